/*
 * Works out which hardware integrations a licence enables, plus a camera count, and publishes each
 * one as an observable property that starts with a fixed value. SubscribeFlags reads the count
 * from an integer feature, gathers six boolean features into a table of property-and-value pairs,
 * and then assigns every true value before any false one. Dispose releases each property once and
 * makes later SubscribeFlags calls do nothing.
 */
using System.Linq;

using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;

using MelraLin.Utils.Rx;

namespace TelnoRen.Model.FeatureFlags.Categories;

public sealed class HardwareFlagsModel : IHardwareFlagsModel
{
    public IObservableProperty<int> NumberOfVideoCameras => _numberOfVideoCameras;
    public IObservableProperty<bool> AreSensorPlatesSupported => _areSensorPlatesSupported;
    public IObservableProperty<bool> IsLightingControlSupported => _isLightingControlSupported;
    public IObservableProperty<bool> IsTrackManagerSupported => _isTrackManagerSupported;
    public IObservableProperty<bool> IsDualPressurePlateSupported => _isDualPressurePlateSupported;
    public IObservableProperty<bool> AreMobileCamerasSupported => _areMobileCamerasSupported;
    public IObservableProperty<bool> IsMultiStationSupported => _isMultiStationSupported;

    /// <summary>
    /// These starting values hold only until the first SubscribeFlags call, and some differ from
    /// the defaults passed there. For example, mobile cameras start as true but become false for a
    /// licence with no AreMobileCamerasSupported entry.
    /// </summary>
    private readonly ObservableProperty<int> _numberOfVideoCameras = new(0);
    private readonly ObservableProperty<bool> _areLaunchMonitorsSupported = new(true);
    private readonly ObservableProperty<bool> _areSensorPlatesSupported = new(true);
    private readonly ObservableProperty<bool> _isLightingControlSupported = new(true);
    private readonly ObservableProperty<bool> _isTrackManagerSupported = new(true);
    private readonly ObservableProperty<bool> _isDualPressurePlateSupported = new(false);
    private readonly ObservableProperty<bool> _areMobileCamerasSupported = new(true);
    private readonly ObservableProperty<bool> _isMultiStationSupported = new(false);

    private bool _isDisposed;

    public void SubscribeFlags(MotionCatalystLicense license)
    {
        if (_isDisposed)
        {
            return;
        }

        // The camera count falls back to the licence's CameraSupport add-on value when there is no
        // NumberOfCameras entry. It is assigned before any of the boolean switches.
        _numberOfVideoCameras.Value = license.Features.GetIntegerFeature(FlagHardwareEnum.NumberOfCameras, license.AddonFunctions.CameraSupport);
        
        // Each pair joins a property to its resolved value. The lighting default is true only when
        // the licence's products include MotionCatalyst, and the sensor plate default follows the
        // MotionPlateSupport add-on.
        var flags = new (ObservableProperty<bool> ObservableProperty, bool Flag)[]
        {
            (_areSensorPlatesSupported, license.Features.GetBooleanFeature(FlagHardwareEnum.AreSensorPlatesSupported, license.AddonFunctions.MotionPlateSupport)),
            (_isLightingControlSupported, license.Features.GetBooleanFeature(FlagHardwareEnum.IsLightingControlSupported, license.Products.HasFlag(MotionCatalystLicense.LicenseProducts.MotionCatalyst))),
            (_isTrackManagerSupported, license.Features.GetBooleanFeature(FlagHardwareEnum.IsTrackManSupported, true)),
            (_isDualPressurePlateSupported, license.Features.GetBooleanFeature(FlagHardwareEnum.IsDualPressurePlateSupported, false)),
            (_areMobileCamerasSupported, license.Features.GetBooleanFeature(FlagHardwareEnum.AreMobileCamerasSupported, false)),
            (_isMultiStationSupported, license.Features.GetBooleanFeature(FlagHardwareEnum.IsMultiStationSupported, false))
        };
        
        // All true values are assigned first and all false ones second, so observers reacting to
        // assignment see every switch that turns on before any switch turns off. With values
        // (true, false, true, false, false, false), sensor plates and track manager are set first,
        // then the other four.
        foreach (var f in flags.Where(f => f.Flag))
        {
            f.ObservableProperty.Value = true;
        }
        
        foreach (var f in flags.Where(f => !f.Flag))
        {
            f.ObservableProperty.Value = false;
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // If one Dispose throws, the finally block still marks the object disposed. The properties
        // after the failing one are then never released, and a repeated call returns at the guard.
        try
        {
            _numberOfVideoCameras.Dispose();
            _areLaunchMonitorsSupported.Dispose();
            _areSensorPlatesSupported.Dispose();
            _isLightingControlSupported.Dispose();
            _isTrackManagerSupported.Dispose();
            _isDualPressurePlateSupported.Dispose();
            _areMobileCamerasSupported.Dispose();
            _isMultiStationSupported.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
