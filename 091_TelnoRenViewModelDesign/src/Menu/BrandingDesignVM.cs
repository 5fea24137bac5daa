/*
 * Supplies fixed values for IBrandingVM: every branding flag returns false, only ShowBetaLabel
 * returns true, and Dispose does nothing, so each instance behaves the same.
 */
using System;
using TelnoRen.ViewModel.Interfaces.Menu;
using ReactiveUI;

namespace TelnoRen.ViewModel.Design.Menu;

public sealed class BrandingDesignVM : IBrandingVM, IDisposable
{
    public bool ShowMainBranding => false;
    public bool ShowCoBranding => false;
    public bool ShowHomeEditionBranding => false;
    public bool ShowSkiJumpBranding => false;
    public bool ShowBaseballBranding => false;
    public bool ShowSoftballBranding => false;
    public bool ShowBriteTixBranding => false;
    public bool ShowGaldaRioBranding => false;
    public bool ShowEvrorixBranding => false;
    public bool ShowForesightBranding => false;

    /// <summary>
    /// The only flag that returns true, so a bound view shows just the beta label.
    /// </summary>
    public bool ShowBetaLabel => true;

    public void Dispose()
    {
    }
}
