/*
 * Turns the takes of a report-mode model into a selectable stack of view-model items. For each
 * take, TakesStackItemVM builds a display description from the activity description, its order
 * within the activity and any movement variation. TakesStackVM mirrors the model's Takes list into
 * a bound collection. Whenever that list changes and nothing is selected, it selects the first
 * item.
 */
using System.Collections.ObjectModel;
using DynamicData;
using DynamicData.Binding;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.Utils.Extensions;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Assessment;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces.Assessment;

namespace TelnoRen.ViewModel.Assessment;

public sealed class TakesStackItemVM : ReactiveObject, ITakesStackItemVM
{
    public TakesStackItemVM(Take take)
    {
        Take = take;
        Activity = Take.Activity;
        // A missing description becomes an empty string so the suffixes below still apply.
        Description = ActivityDescription.Activities[take.Activity].Description ?? "";
        // Only a positive order is shown. For example, a description "Walk" with order 2 becomes
        // "Walk (2)", while a null or 0 order leaves "Walk" as it is.
        if (Take.ActivityOrder is > 0)
        {
            Description = $"{Description} ({Take.ActivityOrder})";
        }

        // A null variation or None adds nothing; any other variation adds ": " and its
        // description, giving for example "Walk (2): " followed by the variation text.
        if (Take.MovementVariation is not null && Take.MovementVariation != MovementVariationEnum.None)
        {
            Description += $": {Take.MovementVariation?.GetDescription()}";
        }
    }

    public ActivityEnum Activity { get; set; }
    public string Description { get; set; }
    public Take Take { get; }
    public bool IsSelected { get; set; }
}

public class TakesStackVM : ReactiveObject, ITakesStackVM
{
    private readonly ReadOnlyObservableCollection<ITakesStackItemVM>? _takes;


    public ReadOnlyObservableCollection<ITakesStackItemVM>? Takes
    {
        get => _takes;
    }


    private ITakesStackItemVM? _selectedItem;


    public ITakesStackItemVM? SelectedItem
    {
        get => _selectedItem;
        set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
    }


    private readonly DisposableGroup _cds = new DisposableGroup();


    public TakesStackVM(ITestReportModeModel reportModeModel)
    {
        // The Transform keeps the model's order without sorting. There is no ObserveOn, so the
        // bound collection changes on whichever thread the model's list emits.
        reportModeModel.Takes.Connect()
           .Transform(s => (ITakesStackItemVM)new TakesStackItemVM(s))
           .Bind(out _takes)
           .Subscribe(_ => SetDefaultSelectedIfNotAssigned())
           .AddTo(_cds);
    }

    private void SetDefaultSelectedIfNotAssigned()
    {
        // An existing selection is kept; only a null selection is replaced by the first item, or
        // stays null when the list is empty.
        if (SelectedItem is null)
        {
            var testSet = _takes?.FirstOrDefault();
            SelectedItem = testSet;
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        _cds.Dispose();
    }
}
