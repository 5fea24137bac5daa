using System;
using MelraLin.MotionCatalyst.DomainModel;
using TelnoRen.ViewModel.Dialogs;

namespace TelnoRen.ViewModel.Dialogs;

// this is to help due with using OpenDialogs - to make it easy to wrap them with register / deregister around.  
public sealed class DialogHelper : IDisposable
{
    /// <summary>
    /// Registers the dialog as open on construction and unregisters it on disposal, so a using
    /// block brackets the dialog's lifetime.
    /// </summary>
    private readonly TelnoRenDialogsEnum _dialogType;
    private readonly DialogsVM _dialogsVm;

    public DialogHelper(TelnoRenDialogsEnum dialogType, DialogsVM dialogsVm)
    {
        _dialogType = dialogType;
        _dialogsVm = dialogsVm;

        _dialogsVm.RegisterOpenDialog(_dialogType);
    }

    public void Dispose()
    {
        // There is no disposed guard, so each extra Dispose call unregisters again.
        _dialogsVm.UnregisterOpenDialog(_dialogType);
    }
}
