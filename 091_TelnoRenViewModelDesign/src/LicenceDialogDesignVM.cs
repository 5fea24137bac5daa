/*
 * Design-time licence dialog showing the info screen with a valid licence. Twelve trial days
 * remain and refreshing is allowed. Each instance builds its own info-screen and new-licence
 * design view models. Commands have no initializers, so they stay at their defaults.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MelraLin.WpfFramework.VM;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Licensing;

namespace TelnoRen.ViewModel.Design;

public sealed class LicenceDialogDesignVM : ViewModelDialogBase, ILicenseDialogVM
{
    /// <summary>
    /// A state name as a string, matching the screen to show.
    /// </summary>
    public string State                            { get;       } = "InfoState";
    public string CloseButtonText                  { get;       } = "Exit";
    /// <summary>
    /// Matches DaysUntilTrialExpires, so the text and the number agree.
    /// </summary>
    public string DaysUntilTrialExpiresDescription { get;       } = "12 days";
    public Double DaysUntilTrialExpires            { get;       } = 12;
    public bool   CanRefreshLicense                { get;       } = true;
    /// <summary>
    /// Initializers run before the constructor body, so both sub-screens exist as soon as the
    /// object is built.
    /// </summary>
    public ILicenseDialogInfoScreenVM InfoScreenVM { get; } = new LicenseDialogInfoScreenDesignVM();
    public ILicenseDialogNewScreenVM NewScreenVM   { get; } = new LicenseDialogNewScreenDesignVM();
    public LicenceDialogDesignVM ()
    {
    }

    /// <summary>
    /// Fixed true, so the dialog always renders the valid-licence look.
    /// </summary>
    public bool            IsLicenseValid { get { return true; } }
    public bool            IsCloseButtonDefault { get { return true; } }
    public ICommand        InstallLicenseCommand { get; }
    public ICommand        BackCommand { get; }
    public bool            CanGoBack { get; set; }
    public ICommand        GoToWebshopCommand { get; }

    public ICommand FreeTrialCommand { get; }
   
    public ICommand InstallNewLicenseCommand { get; }
    public bool CanInstallLicense { get; }
    public bool IsTelnoRen { get; }
    public ICommand RefreshLicenseCommand { get; }
    public event Action<IFreeTrialDialogVM> ShowFreeTrialDialogEvent;
}
