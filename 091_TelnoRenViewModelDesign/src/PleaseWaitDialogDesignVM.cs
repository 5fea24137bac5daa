/*
 * Design-time please-wait dialog with a fixed header, a long message, progress at 40 and
 * cancelling allowed. IsProgressIndeterminate exists twice: once as a public get-only property set
 * to false in the constructor, and once as an explicit IPleaseWaitDialogVM implementation that
 * returns true. The value read therefore depends on whether the caller goes through the class or
 * the interface.
 */
using System;
using System.Windows;
using System.Windows.Input;
using JetBrains.Annotations;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.WpfFramework.VM;
using ReactiveUI;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// Design ViewModel for the Please Wait dialog
    /// </summary>
    /// <seealso cref="ViewModelDialogReactiveBase" />
    /// <seealso cref="IPleaseWaitDialogVM" />
    [UsedImplicitly]
    public class PleaseWaitDialogDesignVM : ViewModelDialogReactiveBase, IPleaseWaitDialogVM
    {
        /// <inheritdoc />
        public string DialogHeader { get; }

        /// <inheritdoc />
        public string Message { get; }

        /// <inheritdoc />
        public double Progress { get; set; }

        public bool Cancellable { get; set; }
        /// <summary>
        /// Private setter and not assigned in the constructor, so it keeps Visibility.Visible, the
        /// enum's zero value, regardless of Cancellable.
        /// </summary>
        public Visibility CancelVisibility { get; private set; }
        public ICommand? CancelCommand { get; private set; }
        public bool IsProgressIndeterminate { get; }
        public string? MessageTitle { get; private set; }
        public Action<WaitDialogViewMode>? StateChanged { get; set; }

        /// <summary>
        /// Constructs a new instance of the PleaseWaitDialogDesignVM class.
        /// </summary>
        public PleaseWaitDialogDesignVM()
        {
            DialogHeader = "Please wait...";
            Message = @"Please wait while balance plate calibrates. Make sure to not stand on the plate while this message is visible. To redo the calibration, just stop and start the measurement. Yadarstiarnstoieanrsotienarostine oarisetnoarsent irse tiarsn tienr stin sritenr sotien rst iersnt iresn tinr st ien srit nrsietn srien t.";

            Progress = 40d;
            Cancellable = true;
            // Sets only the class property; the explicit interface member below still returns
            // true.
            IsProgressIndeterminate = false;
        }

        /// <summary>
        /// Explicit interface implementation: any read through IPleaseWaitDialogVM returns true,
        /// not the false stored in the public property.
        /// </summary>
        bool IPleaseWaitDialogVM.IsProgressIndeterminate => true;
    }
}
