using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// View model for LicenseDialog
    /// </summary>
    public interface ILicenseDialogVM : IDialogVM
    {
        #region Child VMs
        /// <summary>
        /// InfoScreen VM
        /// </summary>
        ILicenseDialogInfoScreenVM InfoScreenVM { get; }

        /// <summary>
        /// New license screen VM
        /// </summary>
        ILicenseDialogNewScreenVM NewScreenVM { get; }

        #endregion

        /// <summary>
        /// Current state
        /// </summary>
        string State { get; }

        /// <summary>
        /// Is license valid?
        /// </summary>
        bool IsLicenseValid { get;}

        /// <summary>
        /// Text for the dialog's close button. It is read-only here, so the view only displays it
        /// and never sets it.
        /// </summary>
        string CloseButtonText { get; }

        /// <summary>
        /// Is the close button the default? It's usually only the default when InfoScreenVM is visible.
        /// </summary>
        public bool IsCloseButtonDefault { get; }

        /// <summary>
        /// Description of the days until the trial expires
        /// </summary>
        string DaysUntilTrialExpiresDescription { get; }

        /// <summary>
        /// Days until the trial expires
        /// </summary>
        double DaysUntilTrialExpires { get; }

        /// <summary>
        /// Install license command
        /// </summary>
        ICommand InstallLicenseCommand { get; }

        /// <summary>
        /// Back command
        /// </summary>
        ICommand BackCommand { get; }

        /// <summary>
        /// Can go back
        /// </summary>
        bool CanGoBack { get; set; }

        /// <summary>
        /// Go to webshop command
        /// </summary>
        ICommand GoToWebshopCommand { get; }

        /// <summary>
        /// Free trial command
        /// </summary>
        ICommand FreeTrialCommand { get; }

        /// <summary>
        /// Install new license command
        /// </summary>
        ICommand InstallNewLicenseCommand { get; }

        /// <summary>
        /// Can a license be installed?
        /// </summary>
        bool CanInstallLicense { get; }

        /// <summary>
        /// Occurs when the free trial dialog should be shown
        /// </summary>
        event Action<IFreeTrialDialogVM> ShowFreeTrialDialogEvent;

        /// <summary>
        /// Is this the TelnoRen product?
        /// </summary>
        bool IsTelnoRen { get; }

        /// <summary>
        /// Refresh license command
        /// </summary>
        ICommand RefreshLicenseCommand { get; }

        /// <summary>
        /// Can the license be refreshed?
        /// </summary>
        bool CanRefreshLicense { get; }
    }
}
