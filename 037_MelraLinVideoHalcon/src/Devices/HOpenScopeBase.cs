/*
 * Holds an opened frame-grabber handle and builds that device's list of settings the first time
 * the list is read. A subclass opens the device in its constructor and passes the raw handle to
 * WhenOpened, which stores it and sets up lazy loaders for the parameter names and settings.
 * LoadSettings matches each parameter the device reports against the stored values and the
 * subclass's predefined definitions, writing stored values back where allowed. StartGrabbing wraps
 * a GrabScope so settings access is reset when grabbing starts and again when it stops. Dispose
 * releases the handle.
 */
using DynamicData.Kernel;
using HalconDotNet;
using MelraLin.Utils;
using MelraLin.Video.Halcon.Extensions;
using MelraLin.Video.Halcon.Settings;
using MotionCatalyst.Logging;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Runtime.InteropServices;
using System.Threading;
using Lock = System.Threading.Lock;

namespace MelraLin.Video.Halcon.Devices;

public abstract class HOpenScopeBase : IDisposable
{
    #region Fields

    /// <summary>
    /// Stays null until WhenOpened runs, and is set back to null on a disposing Dispose.
    /// </summary>
    private HAcqHandle _acqHandle;
    /// <summary>
    /// Both lazies are created only in WhenOpened, so AvailableParameters, and StartGrabbing on
    /// disposal, need the device to be opened first.
    /// </summary>
    private Lazy<IReadOnlyCollection<string>> _availableParameters;
    private bool _isDisposed;
    private Lazy<List<HSetting>> _settings;

    private readonly HalconFrameGrabberBase _frameGrabber;
    private readonly IReadOnlyList<SerializedDeviceSetting> _serializedDeviceSettings;
    /// <summary>
    /// Guards callback queries and registration so calls on the device handle from different
    /// threads do not overlap.
    /// </summary>
    protected readonly Lock SyncRoot = new();

    #endregion


    #region Constructor

    protected HOpenScopeBase(HalconFrameGrabberBase frameGrabber, HImageFormat imageFormat, IReadOnlyList<SerializedDeviceSetting> serializedDeviceSettings)
    {
        ImageFormat = imageFormat;
        _frameGrabber = frameGrabber;
        _serializedDeviceSettings = serializedDeviceSettings;
    }

    #endregion


    #region Properties

    public HImageFormat ImageFormat { get; private set; }

    public HAcqHandle AcqHandle
    {
        get => _acqHandle;
        private set => _acqHandle = value;
    }

    /// <summary>
    /// Reading this forces the first load of all settings, which queries the device; it is null
    /// before WhenOpened.
    /// </summary>
    public IEnumerable<HSetting> Settings => _settings?.Value;

    public IReadOnlyCollection<string> AvailableParameters => _availableParameters.Value;

    #endregion


    #region Methods

    public abstract string GetVideoSourceName();

    public abstract IDisposable RegisterCallbackType(HTuple acqHandle, HCallbackTypes callback, HalconAPI.HFramegrabberCallback callbackDelegate, HMutex mutex);

    public IEnumerable<string> GetAvailableCallbackTypes()
    {
        using Lock.Scope _ = SyncRoot.EnterScope();

        // Checks the parameter list of the frame grabber interface, not of the opened handle,
        // before asking the handle for the value.
        if (_frameGrabber.AvailableParameters.Contains("available_callback_types") == false)
        {
            // Returns an empty sequence if the interface has no such parameter, or if the device
            // reports no types.
            return [];
        }

        HOperatorSet.GetFramegrabberParam(AcqHandle, "available_callback_types", out HTuple data);
        
        if (data.Length <= 0)
        {
            return [];
        }

        string[] callbackTypes = new string[data.Length];

        for (int i = 0; i < data.Length; i++)
        {
            callbackTypes.SetValue(data.TupleSelect(i).ToString(), i);
        }

        return callbackTypes;
    }

    /// <summary>
    /// Turns each open setting into a "key=value" string, so a setting for num_buffers with value
    /// 20 becomes "num_buffers=20"; an empty tuple is returned for null or empty input.
    /// </summary>
    protected static HTuple ConstructGeneric(IEnumerable<HSettingOpenBase> genericSettings)
    {
        if (genericSettings == null || genericSettings.Any() == false)
        {
            return new HTuple();
        }

        HTuple tuple = new HTuple();

        foreach (string setting in genericSettings.Select(v => $"{v.Def.Key}={v.Value.Value}"))
        {
            tuple.Append(setting);
        }

        return tuple;
    }

    /// <summary>
    /// Must be called once by the subclass after the device is open; nothing is read from the
    /// device until one of the lazies is first used.
    /// </summary>
    protected void WhenOpened(HTuple acqHandle)
    {
        AcqHandle = new HAcqHandle(acqHandle);
        Log.Video.Debug("HAcqHandle created");

        _availableParameters = new Lazy<IReadOnlyCollection<string>>(() => AcqHandle.GetParamStringArray("available_param_names"));
        _settings = new Lazy<List<HSetting>>(LoadSettings);
    }

    private List<HSetting> LoadSettings()
    {
        // Loads the list, then lets a subclass adjust it before it is cached by the lazy.
        List<HSetting> list = HOpenScopeBase.LoadSettings(this, _serializedDeviceSettings, AvailableParameters, SettingsPredefined);
        WhenSettingsLoaded(list);
        return list;
    }

    public abstract ReadOnlyCollection<HSettingDef> SettingsPredefined { get; }

    protected virtual void WhenSettingsLoaded(List<HSetting> settings)
    {
    }

    private static List<HSetting> LoadSettings(HOpenScopeBase openScope, IReadOnlyList<SerializedDeviceSetting> serializedDeviceSettings, IReadOnlyCollection<string> availableParameters,  ReadOnlyCollection<HSettingDef> settingsPredefined)
    {
        // Predefined definitions and stored values are both keyed without regard to case, so a
        // stored "gain" still matches a device parameter named "Gain".
        var indexedSettingsPredefined = settingsPredefined.ToDictionary(v => v.Key, StringComparer.OrdinalIgnoreCase);
        Dictionary<string, SerializedDeviceSetting> serializedSettingsDict = null;

        if (serializedDeviceSettings != null)
        {
            var duplicates = serializedDeviceSettings.Duplicates(v => v.Key);

            if (duplicates.Any())
            {
                Log.Video.Warn("Duplicate settings: " + string.Join(", ", duplicates.Select(v => v.Key)));
            }

            // When keys are duplicated, only the first stored entry is kept, after the warning
            // above.
            serializedSettingsDict = serializedDeviceSettings
                .DistinctBy(v => v.Key)
                .ToDictionary(v => v.Key, StringComparer.OrdinalIgnoreCase);
        }
        // Settings are built in parallel, one per device parameter, so the resulting order is
        // arbitrary until the sort below.
        var settings = availableParameters.AsParallel()
            .Select(p => CreateSetting(openScope, serializedSettingsDict, indexedSettingsPredefined, p))
            .ToList();

        // Keys starting with a lowercase letter come first, then keys starting with an uppercase
        // letter, each group sorted; keys whose first character is neither lower nor upper case
        // are left out.
        var beginXs = settings.Where(r => char.IsLower(r.Def.Key[0])).OrderBy(r => r.Def.Key);
        var beginUppers = settings.Where(r => char.IsUpper(r.Def.Key[0])).OrderBy(r => r.Def.Key);

        return beginXs.Concat(beginUppers).ToList();
    }

    private static HSetting CreateSetting(HOpenScopeBase openScope, Dictionary<string, SerializedDeviceSetting> serializedDeviceSettings,Dictionary<string, HSettingDef> indexedSettingsPredefined, string paramName)
    {
        // A stored value takes precedence: the setting is built from it, together with the
        // predefined definition when one exists.
        if (serializedDeviceSettings != null && serializedDeviceSettings.TryGetValue(paramName, out SerializedDeviceSetting serializedDeviceSetting))
        {
            HSetting hSetting = indexedSettingsPredefined.TryGetValue(paramName, out HSettingDef hSettingDef) == true ? HSetting.Create(openScope, serializedDeviceSetting, hSettingDef) : HSetting.Create(openScope, serializedDeviceSetting);

            if (hSetting != null)
            {
                try
                {
                    // The stored value is written back only when it is non-null, the setting is
                    // enabled and writable, is not an action, and its key does not begin with
                    // "Gev".
                    if (serializedDeviceSetting.Value != null && hSetting.IsEnabled.Value == true && hSetting.CanWrite.Value == true && hSetting is not HSettingAction && hSetting.Def.Key.StartsWith("Gev", StringComparison.Ordinal) == false)
                    {
                        hSetting.RawValue = new HTuple(serializedDeviceSetting.Value);
                    }
                }
                catch (Exception exception)
                {
                    // A failed write is logged and the setting is still returned with the value
                    // the device holds.
                    Log.Video.Warn(exception, "Failed to set setting value");
                }

                return hSetting;
            }
        }

        // This is reached when there is no stored value or the build from it returned null; the
        // predefined definition is used next, then the bare parameter name.
        if (indexedSettingsPredefined.TryGetValue(paramName, out HSettingDef settingDef))
        {
            return HSetting.Create(openScope, settingDef, false);
        }

        return HSetting.Create(openScope, paramName);
    }

    #endregion


    #region IDisposable

    ~HOpenScopeBase()
    {
        Dispose(isDisposing: false);
    }
    
    public void Dispose()
    {
        Dispose(isDisposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The flag is set in finally, so a second call does nothing even if the first one threw; the
    /// handle is disposed only on the Dispose path, not from the finalizer.
    /// </summary>
    protected virtual void Dispose(bool isDisposing)
    {
        try
        {
            if (_isDisposed == true)
            {
                return;
            }

            if (isDisposing == true)
            {
                _acqHandle?.Dispose();
                _acqHandle = null;
            }
        }
        finally
        {
            _isDisposed = true;
        }
    }

    #endregion


    #region Grab lifecycle

    /// <summary>
    /// Starts grabbing frames from the device.
    /// </summary>
    /// <returns>
    /// A <see cref="DependentCompositeDisposable{GrabScope}"/> that can be disposed to stop grabbing.
    /// </returns>
    public DependentCompositeDisposable<GrabScope> StartGrabbing(Action<GrabScope.Image> func)
    {
        // Runs the same reset when the returned composite is disposed, so settings are re-checked
        // after grabbing stops.
        IDisposable unlockSettingsDisposable = Disposable.Create(InvalidateAllSettingsAccess);

        DependentCompositeDisposable<GrabScope> composite = new(
            new GrabScope(this, func), 
            DisposeOrder.ReverseDependency, 
            unlockSettingsDisposable);

        // Resets access right away, because settings that could be written while idle may change
        // while grabbing.
        InvalidateAllSettingsAccess();

        return composite;
    }

    private void InvalidateAllSettingsAccess()
    {
        // If settings were never loaded, there is nothing to reset, and the list is not loaded
        // just for this.
        if (_settings.IsValueCreated)
        {
            foreach (HSetting hSetting in _settings.Value)
            {
                if (hSetting.IsLocked.Value == false)
                {
                    // Locked settings keep their state, and no new value is read from the device
                    // during the reset.
                    hSetting.InvalidateAccess(pollNewValue: false);
                }
            }
        }
    }

    #endregion
}
