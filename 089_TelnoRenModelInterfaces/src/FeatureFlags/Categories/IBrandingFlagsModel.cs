using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces.FeatureFlags.Categories;

/// <summary>
/// Feature flags for application branding and company name visibility.
/// Controls whether specific brand names (MS:Golf/MC) appear in UI elements, fields, and data.
/// </summary>
public interface IBrandingFlagsModel : IFlagsModel, IDisposable
{
    /// <summary>
    /// Enables ForeSight branding elements (LaunchMonitorTypeMap, AirPairModal).
    /// Controls visibility of "ForeSight Launch Monitor" company name in UI.
    /// </summary>
    IObservableProperty<bool> ForeSight { get; }

    /// <summary>
    /// Enables GaldaRio branding elements (LaunchMonitorTypeMap, AirPairModal).
    /// Controls visibility of "GaldaRio Device" company name in UI.
    /// </summary>
    IObservableProperty<bool> GaldaRio { get; }

    /// <summary>
    /// Enables BriteTix branding elements (LaunchMonitorTypeMap, AirPairModal).
    /// Controls visibility of "BriteTix Launch Monitor" company name in UI.
    /// </summary>
    IObservableProperty<bool> BriteTix { get; }

    /// <summary>
    /// Enables Evrorix template branding elements (TemplateManager, TemplateAdmin).
    /// Controls custom UI text display for Evrorix-branded templates.
    /// </summary>
    IObservableProperty<bool> Evrorix { get; }

    /// <summary>
    /// Enables Baseball Pitching branding elements (PortalForm, ServineAppSettings).
    /// Controls visibility of "Baseball Pitching" website URL reference.
    /// </summary>
    IObservableProperty<bool> Baseball { get; }

    /// <summary>
    /// Enables Softball Pitching branding elements (PortalForm, ServineAppSettings).
    /// Controls visibility of "Softball Pitching" website URL reference.
    /// </summary>
    IObservableProperty<bool> Softball { get; }

    /// <summary>
    /// Enables Ski Jump branding elements (PortalForm, ServineAppSettings).
    /// Controls visibility of "Ski Jump" website URL reference.
    /// </summary>
    IObservableProperty<bool> SkiJump { get; }

    /// <summary>
    /// Enables Home Edition branding elements (MainFrm).
    /// Controls  visibility of home edition.
    /// </summary>
    IObservableProperty<bool> HomeEdition { get; }

    /// <summary>
    /// Enables Promoting Motion Catalyst in TelnoRen.
    /// Controls the promotion message display for TelnoRen users teasing the full Motion Catalyst capabilities.
    /// </summary>
    IObservableProperty<bool> PromoteMCInSC { get; }
}
