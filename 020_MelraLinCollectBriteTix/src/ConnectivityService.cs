/*
 * Discovers BriteTix launch monitors on the network and turns their addresses into receivers. The
 * configured IP, or loopback when it does not parse, is paired with the two configured ports to
 * form the candidate endpoints that the polling locator probes while searching is enabled. Found
 * devices are merged with fake devices built from data file paths, and those appear only while the
 * debug setting for fake devices is on. A device's address decides its client type: first by
 * matching a fake data file path, then by the port after its last colon. That type then picks the
 * receiver class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.Collect.BriteTix.BriteTixProStudio;
using MelraLin.Collect.BriteTix.TruGolfE6;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using DynamicData;
using MotionCatalyst.Settings.Hardware;

namespace MelraLin.Collect.BriteTix;

public sealed class ConnectivityService : LaunchMonitorConnectivityServiceNetworkBase
{
  private readonly LaunchMonitorSettings _launchMonitorSettings;
  private readonly PollingNetworkDeviceLocator _pollingNetworkDeviceLocator;
  /// <summary>
  /// Guards Dispose so that the locator and endpoint list are released only once.
  /// </summary>
  private bool _isDisposed;
  /// <summary>
  /// Holds exactly two endpoints at a time, which are rebuilt whenever the IP or port settings
  /// change.
  /// </summary>
  private readonly SourceList<IPEndPoint> _possibleEndPoints;
  private const string Make = "BriteTix";

  public ConnectivityService(
    HardwareSettings hardwareSettings,
    DebugSettings debugSettings,
    IShouldSearchForLaunchMonitorDevicesService shouldSearchForLaunchMonitorDevices,
    ISchedulers schedulers)
  {
    ArgumentNullException.ThrowIfNull(hardwareSettings, nameof (hardwareSettings));
    ArgumentNullException.ThrowIfNull(debugSettings, nameof (debugSettings));
    this._launchMonitorSettings = hardwareSettings.LaunchMonitor;
    // Emits a new tuple each time any of the three address settings changes, so the endpoint list
    // follows edits made at runtime.
    IObservable<(string, int, int)> customIpObs = hardwareSettings.GetReactiveProperty<(string, int, int)>((Func<HardwareSettings, (string, int, int)>) (v => (v.LaunchMonitor.BriteTixIP, v.LaunchMonitor.BriteTixPort, v.LaunchMonitor.BriteTixProStudioPort)));
    this._possibleEndPoints = new SourceList<IPEndPoint>(ObservableChangeSet.Create<IPEndPoint>((Func<ISourceList<IPEndPoint>, IDisposable>) (v => customIpObs.Subscribe((Action<(string, int, int)>) (customIpSettings =>
    {
      // An empty or malformed IP setting falls back to loopback instead of failing.
      IPAddress ipAddress = IPAddress.Loopback;
      if (IPAddress.TryParse(customIpSettings.Item1, out IPAddress? parsedIpAddress))
        ipAddress = parsedIpAddress;
      // EditDiff replaces the contents with these two endpoints and reports only what differs, so
      // an unchanged endpoint is not removed and re-added.
      v.EditDiff<IPEndPoint>((IEnumerable<IPEndPoint>) new IPEndPoint[2]
      {
        new IPEndPoint(ipAddress, this._launchMonitorSettings.BriteTixPort),
        new IPEndPoint(ipAddress, this._launchMonitorSettings.BriteTixProStudioPort)
      });
    })))));
    // The locator gets the two conversion methods below, so every endpoint it finds becomes an
    // address of the form "ip:port" and an identifier with the same string.
    this._pollingNetworkDeviceLocator = new PollingNetworkDeviceLocator(this.PossibleEndPoints, new Func<LaunchMonitorAddress, LaunchMonitorIdentifier>(this.AddressToIdentifier), new Func<IPEndPoint, LaunchMonitorAddress>(this.EndPointToAddress), (IObservable<bool>) shouldSearchForLaunchMonitorDevices, schedulers);
    // Or yields the union of real and fake devices; the fake entries stay in the list only while
    // UseFakeLaunchMonitorDevices is true.
    this.Devices = this._pollingNetworkDeviceLocator.Devices.Connect().Or<LaunchMonitorIdentifier>(((IEnumerable<string>) ReceiverFakeProStudio.GetFakeDataFilePaths()).Concat<string>((IEnumerable<string>) ReceiverFakeTrueGolfE6.GetFakeDataFilePaths()).Select<string, LaunchMonitorAddress>((Func<string, LaunchMonitorAddress>) (v => new LaunchMonitorAddress(v, LaunchMonitorTypeEnum.LaunchMonitor_BriteTix))).Select<LaunchMonitorAddress, LaunchMonitorIdentifier>(new Func<LaunchMonitorAddress, LaunchMonitorIdentifier>(this.AddressToIdentifier)).AsObservableChangeSet<LaunchMonitorIdentifier>(false).FilterOnObservable<LaunchMonitorIdentifier>((Func<LaunchMonitorIdentifier, IObservable<bool>>) (_ => debugSettings.GetReactiveProperty<bool>((Func<DebugSettings, bool>) (v => v.UseFakeLaunchMonitorDevices))))).AsObservableList<LaunchMonitorIdentifier>();
  }

  public override IObservableList<LaunchMonitorIdentifier> Devices { get; }

  protected override IObservableList<IPEndPoint> PossibleEndPoints
  {
    get => (IObservableList<IPEndPoint>) this._possibleEndPoints;
  }

  public override void Dispose()
  {
    if (this._isDisposed)
      return;
    try
    {
      this._pollingNetworkDeviceLocator.Dispose();
      this._possibleEndPoints.Dispose();
    }
    finally
    {
      // base.Dispose runs in finally so the base class is released even if disposing the locator
      // or list throws.
      base.Dispose();
      this._isDisposed = true;
    }
  }

  public override ILaunchMonitorReceiver? TryCreateReceiver(LaunchMonitorIdentifier identifier)
  {
    // Fake devices are never found by the locator, so their address is rebuilt from the
    // identifier's own string, which is the data file path.
    LaunchMonitorAddress address = this.TryGetAddress(identifier) ?? new LaunchMonitorAddress(identifier.Identifier, identifier.Type);
    LaunchMonitorMetadata deviceMetadata = new LaunchMonitorMetadata(Make, this.AddressToClientType(address).GetDescription<BriteTixClientTypeEnum>());
    switch (this.AddressToClientType(address))
    {
      case BriteTixClientTypeEnum.Unknown:
        // An address whose port matches neither configured port yields no receiver rather than an
        // exception.
        return (ILaunchMonitorReceiver) null;
      case BriteTixClientTypeEnum.TrueGolfE6:
        // Only the network receivers get this service; the fake ones replay files and do not need
        // it.
        return (ILaunchMonitorReceiver) new ReceiverTruGolfE6(identifier, address, this, deviceMetadata);
      case BriteTixClientTypeEnum.FakeTrueGolfE6:
        return (ILaunchMonitorReceiver) new ReceiverFakeTrueGolfE6(identifier, address, deviceMetadata);
      case BriteTixClientTypeEnum.ProStudio:
        return (ILaunchMonitorReceiver) new ReceiverProStudio(identifier, address, this, deviceMetadata);
      case BriteTixClientTypeEnum.FakeProStudio:
        return (ILaunchMonitorReceiver) new ReceiverFakeProStudio(identifier, address, deviceMetadata);
      default:
        throw new ArgumentOutOfRangeException();
    }
  }

  public override LaunchMonitorAddress? TryGetAddress(LaunchMonitorIdentifier identifier)
  {
    return this._pollingNetworkDeviceLocator.TryGetAddress(identifier);
  }

  protected override LaunchMonitorIdentifier AddressToIdentifier(LaunchMonitorAddress address)
  {
    // The identifier reuses the address string unchanged, which is what lets TryCreateReceiver
    // rebuild an address from an identifier.
    LaunchMonitorTypeEnum type = LaunchMonitorTypeEnum.LaunchMonitor_BriteTix;
    string str = address.Address;
    if (str == null)
      throw new InvalidOperationException();
    return new LaunchMonitorIdentifier(str, type);
  }

  protected override LaunchMonitorAddress EndPointToAddress(IPEndPoint endPoint)
  {
    return new LaunchMonitorAddress(endPoint.ToString(), LaunchMonitorTypeEnum.LaunchMonitor_BriteTix);
  }

  private BriteTixClientTypeEnum AddressToClientType(LaunchMonitorAddress address)
  {
    // Splitting on ':' and taking the last part also handles IPv6 endpoints: "[::1]:5000" gives a
    // last part of "5000".
    string[] strArray = address.Address.Split(':', StringSplitOptions.None);
    // Fake paths are checked before the port, so a file path is never mistaken for a network
    // address.
    if (((IEnumerable<string>) ReceiverFakeProStudio.GetFakeDataFilePaths()).Contains<string>(address.Address))
      return BriteTixClientTypeEnum.FakeProStudio;
    if (((IEnumerable<string>) ReceiverFakeTrueGolfE6.GetFakeDataFilePaths()).Contains<string>(address.Address))
      return BriteTixClientTypeEnum.FakeTrueGolfE6;
    int port;
    if (strArray.Length > 1 && int.TryParse(strArray[strArray.Length - 1], out port))
    {
      if (port == this._launchMonitorSettings.BriteTixPort)
        return BriteTixClientTypeEnum.TrueGolfE6;
      if (port == this._launchMonitorSettings.BriteTixProStudioPort)
        return BriteTixClientTypeEnum.ProStudio;
    }
    return BriteTixClientTypeEnum.Unknown;
  }
}
