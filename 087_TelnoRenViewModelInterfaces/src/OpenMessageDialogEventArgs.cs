/*
 * Event arguments carrying a message dialog view model and its dialog type, both readonly fields
 * fixed at construction, for the handler that opens the dialog.
 */
using MelraLin.MotionCatalyst.DomainModel;
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public sealed class OpenMessageDialogEventArgs : EventArgs
    {
        public readonly IMessageDialogVM ViewModel;

        public readonly MessageDialogType MessageDialogType;

        public OpenMessageDialogEventArgs(IMessageDialogVM viewModel, MessageDialogType dialogType)
        {
            this.ViewModel = viewModel;
            this.MessageDialogType = dialogType;
        }
    }
}
