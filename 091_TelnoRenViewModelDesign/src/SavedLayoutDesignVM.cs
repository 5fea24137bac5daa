/*
 * Design-time saved layout with an ID, a name and a creation date, all fixed at construction. Its
 * apply and delete commands run empty actions, so they can be executed but change nothing. Dispose
 * is idempotent.
 */
using System;
using System.Reactive.Disposables;
using System.Windows.Input;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public sealed class SavedLayoutDesignVM : ReactiveObject, ISavedLayoutVM
{
    private readonly CompositeDisposable _disposables = new ();
    private bool _isDisposed;

    public SavedLayoutDesignVM(string id, string name, DateTime createdDate)
    {
        ID = id;
        Name = name;
        CreatedDate = createdDate;
        
        // Empty actions give the buttons commands that can execute and do nothing.
        ApplyLayoutCommand = ReactiveUI.ReactiveCommand.Create(() => { });
        DeleteLayoutCommand = ReactiveUI.ReactiveCommand.Create(() => { });
    }

    public string    ID          { get; }
    public string    Name        { get; }
    public DateTime  CreatedDate { get; }
    public ICommand? ApplyLayoutCommand { get; }
    public ICommand? DeleteLayoutCommand { get; }

    public void Dispose ()
    {
        // Guards against a second call disposing the container again.
        if (this._isDisposed)
            return;
        this._isDisposed = true;
        this._disposables.Dispose ();
    }
}
