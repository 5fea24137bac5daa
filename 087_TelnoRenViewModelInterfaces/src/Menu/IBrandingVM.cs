/*
 * Exposes read-only flags that a menu view binds to in order to show or hide each branding element
 * and a beta label; it is disposable, so its owner should dispose it.
 */
namespace TelnoRen.ViewModel.Interfaces.Menu;

public interface IBrandingVM : IDisposable
{
    bool ShowMainBranding { get; }
    bool ShowCoBranding { get; }
    bool ShowHomeEditionBranding { get; }
    bool ShowSkiJumpBranding { get; }
    bool ShowBaseballBranding { get; }
    bool ShowSoftballBranding { get; }
    bool ShowBriteTixBranding { get; }
    bool ShowGaldaRioBranding { get; }
    bool ShowEvrorixBranding { get; }
    bool ShowForesightBranding { get; }
    bool ShowBetaLabel { get; }
}
