using System;
using MelraLin.MotionCatalyst.DomainModel;


namespace TelnoRen.ViewModel.Dialogs
{
  /// <summary>
  /// Used to keep track of a dialog state where the dialog is open.
  /// </summary>
  public sealed class DialogHelper : IDisposable
  {
    /// <summary>
    /// Registers the dialog of the given type as open until this instance is disposed.
    /// </summary>
    /// <param name="dialogType">Type of dialog.</param>
    /// <param name="dialogsVm">View model that keeps track of the open dialogs.</param>
    public DialogHelper(TelnoRenDialogsEnum dialogType, DialogsVM dialogsVm)
    {
      _dialogType = dialogType;
      _dialogsVm = dialogsVm;
      _dialogsVm.RegisterOpenDialog(_dialogType);
    }

    public void Dispose()
    {
      // Not guarded, so disposing twice unregisters twice.
      _dialogsVm.UnregisterOpenDialog(_dialogType);
    }

    private readonly TelnoRenDialogsEnum _dialogType;
    private readonly DialogsVM _dialogsVm;
  }
}
