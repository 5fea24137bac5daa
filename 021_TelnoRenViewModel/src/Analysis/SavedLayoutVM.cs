/*
 * Holds one saved layout's id, name and creation time, together with two commands that pass the
 * entry itself to callbacks supplied by its owner. The owner decides what applying or deleting
 * means. Disposing the entry disposes both commands.
 */
using System;
using System.Windows.Input;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis;

/// <summary>
/// One saved layout of the favourites list. Its commands hand the entry back to the owner (LayoutFavoritesVM),
/// which applies or deletes it.
/// </summary>
public sealed class SavedLayoutVM : ReactiveObject, ISavedLayoutVM
{
    private readonly ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> _applyLayoutCommand;
    private readonly ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> _deleteLayoutCommand;

    public SavedLayoutVM(string id, string name, DateTime createdDate, Action<ISavedLayoutVM> applyLayout, Action<ISavedLayoutVM> deleteLayout)
    {
        ArgumentNullException.ThrowIfNull(applyLayout);
        ArgumentNullException.ThrowIfNull(deleteLayout);
        ID = id;
        Name = name;
        CreatedDate = createdDate;
        // The lambdas capture this, so the owner's callback receives this exact instance and can
        // find it in its own list by reference.
        _applyLayoutCommand = ReactiveCommand.Create(() => applyLayout(this));
        _deleteLayoutCommand = ReactiveCommand.Create(() => deleteLayout(this));
    }

    public string ID { get; }

    public string Name { get; }

    public DateTime CreatedDate { get; }

    public ICommand ApplyLayoutCommand => _applyLayoutCommand;

    public ICommand DeleteLayoutCommand => _deleteLayoutCommand;

    public void Dispose()
    {
        _applyLayoutCommand.Dispose();
        _deleteLayoutCommand.Dispose();
    }
}
