/*
 * Queries HALCON's frame-grabber information for one interface type and keeps two observable
 * device lists up to date. The constructor loads the native library, then sets up lazy queries for
 * parameter names, bit depths and colour spaces; each query runs on first read of its property.
 * UpdateDevices, under a lock, diffs the reported devices into the available list and rebuilds the
 * unavailable list from boards that the interface reports but that are missing from the device
 * list. Subscriptions made in the constructor log each identifier added to either list. Subclasses
 * supply the open-setting definitions and Open.
 */
#region Using

using System.Collections;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Kernel;
using HalconDotNet;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Halcon.Settings;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;

#endregion

namespace MelraLin.Video.Halcon.Devices;

public abstract class HalconFrameGrabberBase : IDisposable
{
    #region Fields

    /// <summary>
    /// Each Lazy runs its HALCON query once, at first read, and keeps the result, so later changes
    /// in what the interface reports are not seen.
    /// </summary>
    private readonly Lazy<IReadOnlyCollection<int>> _availableColorBits;
    private readonly Lazy<IReadOnlyCollection<string>> _availableColorSpaces;
    private readonly Lazy<IReadOnlyCollection<string>> _availableParameters;
    private readonly Lazy<IReadOnlyCollection<string>> _availableParametersReadonly;
    private readonly Lazy<IReadOnlyCollection<string>> _availableParametersWriteonly;
    private bool _isDisposed;

    #endregion

    #region Properties

    public abstract IReadOnlyCollection<HSettingDef> DefinedOpenSettings { get; }

    public abstract IReadOnlyCollection<HSettingDef> DefinedOpenSettingsGeneric { get; }

    #endregion

    #region Methods

    public abstract HOpenScopeBase Open(HalconDeviceIdentifier device, HImageFormat imageFormat, IReadOnlyList<HSettingOpenBase>? openSettings = null, IReadOnlyList<HSettingOpenBase>? openSettingsGeneric = null, IReadOnlyList<SerializedDeviceSetting>? serializedDeviceSettings = null);

    #endregion

    #region Fields

    private readonly SourceList<HalconDeviceIdentifier>
        _devicesAvailable = new();

    private readonly SourceList<HalconDeviceIdentifier>
        _devicesNotAvailable = new();

    /// <summary>
    /// Serializes UpdateDevices so two concurrent refreshes cannot interleave their edits of the
    /// two lists.
    /// </summary>
    private readonly Lock _syncRoot = new();
    /// <summary>
    /// Holds the logging subscriptions; Dispose releases them before the lists they observe.
    /// </summary>
    private readonly DisposableGroup _subs = new();

    #endregion

    #region Constructors

    protected HalconFrameGrabberBase(HFrameGrabberInterfaceType interfaceType)
    {
        // Runs before any HOperatorSet call, since the lazy queries and device updates all call
        // into HALCON.
        HalconNativeLibLoader.Initialize();

        InterfaceType = interfaceType;

        // Parameter-name lists are sorted, while colour spaces stay in the order the interface
        // reports them.
        _availableParameters = new Lazy<IReadOnlyCollection<string>>(()
            => GetAvailableValuesString("parameters", true));
        _availableParametersReadonly = new Lazy<IReadOnlyCollection<string>>(()
            => GetAvailableValuesString("parameters_readonly", true));
        _availableParametersWriteonly = new Lazy<IReadOnlyCollection<string>>(()
            => GetAvailableValuesString("parameters_writeonly", true));
        _availableColorBits = new Lazy<IReadOnlyCollection<int>>(()
            => GetAvailableValuesInt("bits_per_channel"));
        _availableColorSpaces = new Lazy<IReadOnlyCollection<string>>(()
            => GetAvailableValuesString("color_space", false));

        // OnItemAdded logs only additions, never removals; on the available list, EditDiff means
        // only newly seen devices are logged.
        _subs.Add(_devicesAvailable.Connect().OnItemAdded(v =>
                Log.Video.Info($"Available device: {v}"))
            .Subscribe());

        // This list is cleared and refilled on every update, so every unavailable device is logged
        // again on each UpdateDevices call.
        _subs.Add(_devicesNotAvailable.Connect().OnItemAdded(v =>
                Log.Video.Info($"Unavailable device: {v}"))
            .Subscribe());
    }

    #endregion

    #region Methods

    public virtual void Dispose()
    {
        // A second call does nothing; the finally below sets the flag even if disposing throws, so
        // a failed dispose is not retried.
        if(_isDisposed) return;

        try
        {
            _subs.Dispose();

            _devicesAvailable.Dispose();
            _devicesNotAvailable.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    #endregion

    public IReadOnlyCollection<int> AvailableColorBits => _availableColorBits.Value;
    public IReadOnlyCollection<string> AvailableColorSpace => _availableColorSpaces.Value;
    public IReadOnlyCollection<string> AvailableParameters => _availableParameters.Value;
    public IReadOnlyCollection<string> AvailableParametersReadonly => _availableParametersReadonly.Value;

    public IReadOnlyCollection<string> AvailableParametersWriteonly =>
        _availableParametersWriteonly.Value;

    public IObservableList<HalconDeviceIdentifier> DevicesAvailable => _devicesAvailable;

    public IObservableList<HalconDeviceIdentifier> DevicesNotAvailable =>
        _devicesNotAvailable;

    public HFrameGrabberInterfaceType InterfaceType { get; }

    /// <summary>
    /// Offers an 8-bit raw format only when the interface reports both 8 bits per channel and the
    /// "raw" colour space; "rgb" maps to 8 bits per channel. An interface reporting neither yields no
    /// formats.
    /// </summary>
    public virtual IEnumerable<HImageFormat> GetImageFormats()
    {
        if(AvailableColorBits.Contains(8)
            && AvailableColorSpace.Contains("raw")) yield
            return new HImageFormat(8, HColorSpace.raw);

        if(AvailableColorSpace.Contains("rgb")) yield return new HImageFormat(8, HColorSpace.rgb);
    }

    public void UpdateDevices()
    {
        // The lock covers both updates, so readers of the lists see them refreshed as a pair by
        // one caller at a time.
        using(_syncRoot.EnterScope())
        {
            UpdateAvailableDevices();

            UpdateNotAvailableDevices();
        }
    }

    protected IReadOnlyCollection<int> GetAvailableValuesInt(string query)
    {
        // The first out value, the textual information, is discarded; the second holds the value
        // list, converted to an int array.
        HOperatorSet.InfoFramegrabber(InterfaceType.ToString(), query, out _, out var hvDevice);

        return hvDevice.ToIArr();
    }

    protected IReadOnlyCollection<string> GetAvailableValuesString(string query, bool sort = false)
    {
        HOperatorSet.InfoFramegrabber(InterfaceType.ToString(), query, out _, out var hvDevice);

        // The null-forgiving operator assumes HALCON always returns a tuple that converts to a
        // string array.
        var values = hvDevice.ToSArr()!;
        if(sort) Array.Sort(values);

        return values;
    }

    private void UpdateAvailableDevices()
    {
        HOperatorSet.InfoFramegrabber(InterfaceType.ToString(), "device", out _, out var hvDeviceList);

        var items = hvDeviceList.ToSArr()!.Select(v => new HalconDeviceIdentifier(InterfaceType, v))
            .ToList();

        // EditDiff adds new identifiers, removes missing ones and leaves unchanged ones, comparing
        // by the identifiers' equality, so subscribers get only the differences.
        _devicesAvailable.EditDiff(items);
    }

    private void UpdateNotAvailableDevices()
    {
        HOperatorSet.InfoFramegrabber(InterfaceType.ToString(), "info_boards", out _, out var hvDeviceListBoards);

        var boards = hvDeviceListBoards.ToSArr()!.Select(v => new HalconDeviceIdentifier(InterfaceType, v))
            .ToList();

        // The device list is queried again here, so it can differ from the one used in
        // UpdateAvailableDevices moments before.
        HOperatorSet.InfoFramegrabber(InterfaceType.ToString(), "device", out _, out var hvDeviceList);

        var devices = hvDeviceList.ToSArr()!.Select(v => new HalconDeviceIdentifier(InterfaceType, v))
            .ToList();

        // Set difference: boards {A, B, C} and devices {B} give {A, C}; Except also drops
        // duplicate boards.
        var unavailableItems = boards.Except(devices).ToList();

        // Clearing and refilling inside one Edit gives subscribers a single change set, not an
        // empty intermediate state.
        _devicesNotAvailable.Edit(collection =>
        {
            collection.Clear();
            collection.AddRange(unavailableItems);
        });
    }
}
