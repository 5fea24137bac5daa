/*
 * Wraps an activity description as a clickable list item with an ordinal. The lazily created
 * ItemClickedCommand raises ItemClickedEvent with the item itself, so a single listener can tell
 * which item was chosen.
 */
using System;
using System.Windows.Input;
using ReactiveUI;
using Splat;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Assessment;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;

namespace TelnoRen.ViewModel.Assessment;

public sealed class ActivitySelectableItem: ReactiveObject, IActivitySelectableItem
{
    public event Action<IActivitySelectableItem> ItemClickedEvent;
    public IActivityDescriptionVM Item { get; }
    public ActivityEnum Activity => Item.Activity;
    private int _order;
    private ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> _itemClickedCommand;

    public int Order
    {
        get => _order;
        set
        {
            this.RaiseAndSetIfChanged(ref _order, value);
            // DescriptionWithOrder is computed from Order, so its change must be raised by hand
            // here.
            this.RaisePropertyChanged(nameof(DescriptionWithOrder));
        }
    }
    public string? Description => Item.Description;
    public ActivityGroupEnum Group => Item.Group;
    /// <summary>
    /// Example: Description "Squat" with Order 2 gives "Squat (2)"; an Order of zero or below gives
    /// the plain Description.
    /// </summary>
    public string DescriptionWithOrder => Order > 0 ? $"{Item.Description} ({Order})" : Description;
    public ICommand ItemClickedCommand => _itemClickedCommand ??= ReactiveCommand.Create(ItemClicked);

    public ActivitySelectableItem(IActivityDescriptionVM item)
    {
        Item = item;
    }

    private void ItemClicked()
    {
        ItemClickedEvent?.Invoke(this);
    }
}
