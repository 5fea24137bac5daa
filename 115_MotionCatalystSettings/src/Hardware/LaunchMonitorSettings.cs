using System.Xml.Serialization;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using TelnoRen.Licensing.Core;

namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// Global configuration of the launch monitor.
/// </summary>
public sealed class LaunchMonitorSettings
{
    private bool _isEnabled;

    //BriteTix
    private BriteTixKitSettings _briteTixKit;

    /// <summary>
    /// Global configuration of the launch monitor.
    /// </summary>
    public LaunchMonitorSettings()
    {
        // The backing field already defaults to false, so this assignment goes through the setter
        // with no change.
        IsEnabled = false;
        BriteTixIP = "127.0.0.1";
        // The BriteTix port and the Pro Studio port are separate defaults and can be set
        // independently.
        BriteTixPort = 2492;
        BriteTixProStudioPort = 2459;
        // The custom addresses start empty and are used only when the matching UseCustom flag is
        // set.
        CustomGaldaRioIP = string.Empty;
        CustomTrackmanIP = string.Empty;
        UseAsTrigger = true;
        ForesightSimWaitForShotFile = true;
        ForesightGCQuadEnableSDKLogging = false;
        _briteTixKit = new BriteTixKitSettings();
    }

    /// <summary>
    /// GaldaRio IP
    /// </summary>
    public string CustomGaldaRioIP { get; set; }
    /// <summary>
    /// GaldaRio Port
    /// </summary>
    public int CustomGaldaRioPort { get; set; }
    /// <summary>
    /// Trackman IP
    /// </summary>
    public string CustomTrackmanIP { get; set; }
    /// <summary>
    /// Trackman port
    /// </summary>
    public int CustomTrackmanPort { get; set; }
    /// <summary>
    /// Should Foresight log to SDK
    /// </summary>
    public bool ForesightGCQuadEnableSDKLogging { get; set; }
    /// <summary>
    /// Should we wait for shot for Foresight Sim
    /// </summary>
    public bool ForesightSimWaitForShotFile { get; set; }
    /// <summary>
    /// BriteTix IP Address
    /// </summary>
    public string BriteTixIP { get; set; }
    /// <summary>
    /// BriteTix IP Port
    /// </summary>
    public int BriteTixPort { get; set; }
    /// <summary>
    /// Launch Pro Studio IP Port
    /// </summary>
    public int BriteTixProStudioPort { get; set; }
    /// <summary>
    /// Enabled
    /// </summary>
    public bool IsEnabled
    {
        get { return _isEnabled; }
        set
        {
            if (_isEnabled == value)
            {
                return;
            }

            _isEnabled = value;
        }
    }

    /// <summary>
    /// Launch Monitor device
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public LaunchMonitorIdentifier LaunchMonitor
    {
        get
        {
            // A null or whitespace identifier is read as "no launch monitor" and returns null.
            if (!string.IsNullOrWhiteSpace(LaunchMonitorIdentifier))
            {
                return new LaunchMonitorIdentifier(LaunchMonitorIdentifier, LaunchMonitorType);
            }

            return null;
        }
        set
        {
            LaunchMonitorIdentifier = value?.Identifier;
            // Clearing the monitor with null resets the type to BriteTix, so the stored type
            // never stays unset.
            LaunchMonitorType = value?.Type ?? LaunchMonitorTypeEnum.BriteTix;
        }
    }

    /// <summary>
    /// Identifier for launch monitor
    /// </summary>
    public string LaunchMonitorIdentifier { get; set; }

    /// <summary>
    /// Type for launch monitor
    /// </summary>
    public LaunchMonitorTypeEnum LaunchMonitorType { get; set; }

    /// <summary>
    /// Time delay for capturing launch monitor following the trigger.
    /// </summary>
    public int TriggerDelayMs { get; set; }

    /// <summary>
    /// Use as Trigger
    /// </summary>
    public bool UseAsTrigger { get; set; }
    /// <summary>
    /// Use a different IP for GaldaRio if the GaldaRio is not on the same LAN
    /// </summary>
    public bool UseCustomGaldaRioAddress { get; set; }
    /// <summary>
    /// Use a different IP for Trackman if the Trackman is not on the same LAN
    /// </summary>
    public bool UseCustomTrackmanAddress { get; set; }

    /// <summary>
    /// BriteTix-specific sub-settings. Returns a non-null default when the underlying
    /// <c>_briteTixKit</c> field is null (covers Settings files written before this property existed).
    /// </summary>
    public BriteTixKitSettings BriteTixKit
    {
        // A null field, as from XML that lacks this element, is replaced by defaults on first
        // read, so callers never get null.
        get { return _briteTixKit ??= new BriteTixKitSettings(); }
        // Assigning null stores defaults instead.
        set { _briteTixKit = value ?? new BriteTixKitSettings(); }
    }
}
