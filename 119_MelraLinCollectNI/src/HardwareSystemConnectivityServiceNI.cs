using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reactive.Linq;

using DynamicData;

using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Win32.SystemEnvironment;

using MotionCatalyst.Logging;

using NationalInstruments.DAQmx;

using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Utilities;

namespace MelraLin.Collect.NI;

/// <summary>
/// Reports a pair of DAQmx devices as one force plate whose identifier is both serial numbers,
/// sorted and joined by a comma.
/// </summary>
public sealed class HardwareSystemConnectivityServiceNI : HardwareSystemConnectivityServiceWindowsDevice<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress>, IForcePlateConnectivityService
{
    
    private readonly SourceList<ForcePlateIdentifier> _devices = new();
    private readonly IDisposable _subscriber;

    private bool _isDisposed;

    public HardwareSystemConnectivityServiceNI(IWindowsDeviceModel windowsDeviceModel) : base(
        windowsDeviceModel,
        ForcePlateDeviceType.NationalInstruments)
    {
        // lets log the number of identified devices connected in windows device model total
        Log.Collect.Debug($"There are {WindowsDevices.Count} identified devices ");
        
        // NI devices don't always make it into the Windows device model in time!
        _subscriber = WindowsDevices
            .Connect()
            .Delay(5.s())   // NI sample device takes a while to be picoed up by window device model.
            .OnItemAdded(_ =>
            {
                // The SDK check registers the resolver before any DAQmx call below.
                if (!IsSdkAvailable())
                {
                    return;
                }

                // Rebuilt from the SDK on every Windows device addition, so the list holds at most
                // one identifier for the whole pair.
                _devices.Edit(l =>
                {
                    // Sorting makes the joined identifier the same for a given pair whatever order
                    // the SDK lists them in.
                    List<string> serialNumbers = GetAvailableDeviceSerialNumbers()
                        .OrderBy(x => x)
                        .ToList();
                    // Any count other than two, including zero, empties the list, so a lone device
                    // or a third one hides the plate.
                    if (serialNumbers.Count != 2)
                    {
                        // for now we expect a pair of NI DAQmx Devices, one to monitor Vertical and one to monitor Horizontal forcePlates.
                        Log.Collect.Warn($"Expected exactly 2 devices, but SDK reported {serialNumbers.Count}. Skipping.");
                        l.Clear();
                        return;
                    }

                    Log.Collect.Info("Found 2 NI devices with serial numbers: " + string.Join(", ", serialNumbers));
                    
                    // For example, serials 200 and 100 become the identifier "100,200".
                    ForcePlateIdentifier identifier = ToIdentifier(string.Join(",", serialNumbers));
                    // EditDiff leaves the list untouched when the same pair is found again, so
                    // subscribers see no remove and add.
                    l.EditDiff([identifier]);
                });
            })
            .OnItemRemoved(_ =>
            {
                // Clears only once fewer than two DAQmx devices remain; a removed Windows device
                // alone does not hide the plate.
                if (DaqSystem.Local.Devices.Length < 2)
                {
                    // NI sample device takes a while to become available - nor can I reliably remove the device.

                    _devices.Clear();
                }
            })
            .SubCatchLog();
    }

    public override IObservableList<ForcePlateIdentifier> Devices => _devices;

    /// <summary>
    /// Loads each device the SDK lists to read its serial number; an empty list when none are
    /// present.
    /// </summary>
    public List<string> GetAvailableDeviceSerialNumbers()
    {
        List<string> list = [];
        
        string[] strArray = DaqSystem.Local.Devices;
        
        foreach (string devName in strArray)
        {
            using Device device = DaqSystem.Local.LoadDevice(devName);
            list.Add(device.SerialNumber.ToString(CultureInfo.InvariantCulture));
        }
        
        return list;
    }

    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The finally block runs the base disposal and sets the flag even if disposing the list or
        // subscription throws.
        try
        {
            _devices.Dispose();
            _subscriber.Dispose();
        }
        finally
        {
            base.Dispose();

            _isDisposed = true;
        }
    }

    /// <summary>
    /// Only Windows devices named USB-9237, compared without regard to case, feed the subscription
    /// above.
    /// </summary>
    protected override bool FilterDevice(DeviceInfo device)
    {
        return device.FriendlyNameOrDescription.Equals("USB-9237", StringComparison.OrdinalIgnoreCase);
    }

    private ForcePlateIdentifier ToIdentifier(string arg) => new(arg, Type);

    /// <summary>
    /// Registers the SDK's assembly resolver, then reports whether the SDK can be used; false when
    /// it is not available or its assemblies cannot be found.
    /// </summary>
    private static bool IsSdkAvailable()
    {
        // The resolver must be registered before any DAQmx call below, so the driver assemblies
        // can be found.
        NISDK.InitializeSDK();

        try
        {
            return NISDK.IsAvailable();
        }
        catch (FileNotFoundException)
        {
            return false;
        }
    }

    /// <summary>
    /// Returns null rather than throwing when the SDK cannot load or the identifier's devices are
    /// not all present.
    /// </summary>
    public override ForcePlateAddress? TryGetAddress(ForcePlateIdentifier identifier)
    {
        // A null identifier string is a caller error, unlike an absent device.
        if (identifier.Identifier == null)
        {
            throw new ArgumentException("Identifier is null", nameof(identifier))
                .AddData(identifier, nameof(identifier));
        }
        
        //only get devices if SDK is loaded
        if (!IsSdkAvailable())
        {
            return null;
        }
        
        List<string> serialNumbers = GetAvailableDeviceSerialNumbers();

        // expect ID in the "1,2" - Vert or Horiz force plate channels for NI USB-9237 are connected to differnet DAQ-mx devices.
        string[] split = identifier.Identifier.Split(',');
        if (split.Length < 2)
        {
            // not enough?
            return null;
        }
        else if (split.Length > 2)
        {
            // too many?
            Log.Collect.Warn($"Too many NI DAQ-mx devices connected. Expected exactly two, one for vertical channels and one for horizontal channels. We got {split.Length}");
            return null;
        }
        
        // lets check all the devices are connected.
        foreach (string s in split)
        {
            // Serials are compared as exact invariant-culture strings, the same form used to build
            // the identifier.
            if (!serialNumbers.Contains(s))
            {
                return null;
            }
        }
        
        // all the devices are connected we are happy here.
        return new ForcePlateAddress(identifier.Identifier, ForcePlateDeviceType.NationalInstruments);
    }
}
