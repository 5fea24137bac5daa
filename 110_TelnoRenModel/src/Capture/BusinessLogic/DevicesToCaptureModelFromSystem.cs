/*
 * Turns live hardware models and setup state into the device lists used for capture. Video devices
 * are narrowed to enabled ones, and launch monitors to enabled ones while the activity is golf
 * swing. The audio list holds whichever single device the trigger model currently reports. Force
 * plate and pressure pad lists are rebuilt by the static builders whenever connected devices,
 * setup, routing plan or station participation change, and are pushed into the base lists with
 * EditDiff. Dispose releases all subscriptions and derived lists together.
 */
using System.Diagnostics;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect.Core.Audio;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.DomainModel.Core;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Hardware.Audio;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Setup;
using TelnoRen.Utilities;


namespace TelnoRen.Model.Capture.BusinessLogic;




/// <summary>
/// Supplies the abstract device lists of DevicesToCaptureModel from system models; ForcePlatesList
/// and PressurePadsList are inherited, and this class only edits them.
/// </summary>
public sealed class DevicesToCaptureModelFromSystem : DevicesToCaptureModel
{
    /// <summary>
    /// Holds the force plate and pressure pad subscriptions so Dispose can end them together.
    /// </summary>
    private readonly DisposableGroup _sub;
    /// <summary>
    /// Guards Dispose so that a second call does nothing.
    /// </summary>
    private bool _isDisposed;

    /// <summary>
    /// Single-entry list that mirrors the trigger model's current audio device; it is exposed
    /// through AudioDevicesList.
    /// </summary>
    private readonly DynamicData.IObservableList<IAudioDevice> _audioDevicesList;

    public DevicesToCaptureModelFromSystem(IDeviceSetupModel deviceSetupModel, IVideoDevicesModel videoDevicesModel, IForcePlateDevicesModel forcePlateDevicesModel, IPressurePadDevicesModel pressurePadDevicesModel, ILaunchMonitorDevicesModel launchMonitorDevicesModel, IAudioTriggerModel audioTriggerDeviceModel, ISportActivityModel sportActivityModel, IStationModel stationModel, ICaptureRoutingPlanModel captureRoutingPlanModel)
    {
        ArgumentNullException.ThrowIfNull(deviceSetupModel);
        ArgumentNullException.ThrowIfNull(videoDevicesModel);
        ArgumentNullException.ThrowIfNull(forcePlateDevicesModel);
        ArgumentNullException.ThrowIfNull(pressurePadDevicesModel);
        ArgumentNullException.ThrowIfNull(sportActivityModel);
        ArgumentNullException.ThrowIfNull(stationModel);
        ArgumentNullException.ThrowIfNull(captureRoutingPlanModel);

        _sub = new DisposableGroup();

        // AutoRefresh re-runs the filter when a device's IsEnabled changes, so toggling a camera
        // adds or removes it even though the source list itself did not change.
        VideoDevices = videoDevicesModel.Devices.Connect()
            .AutoRefresh(v => v.IsEnabled)
            .Filter(v => v.IsEnabled)
            .AsObservableList();

        // A monitor is included only while its own IsEnabled is true and the activity is
        // GolfSwing; CombineLatest emits nothing until both sources have produced a value.
        LaunchMonitors = launchMonitorDevicesModel.Devices.Connect().FilterOnObservable(v =>
        {
            var capture = v.WhenAnyValue(x => x.IsEnabled);
            return sportActivityModel.Activity.Select(a => a == ActivityEnum.GolfSwing).CombineLatest(capture, (a, b) => a && b);
        }).AsObservableList();

        // === FORCE PLATE ===
        var captureRoutingPlanChanged = captureRoutingPlanModel.Plan;
        // Both streams are shared by the force plate and pressure pad pipelines, so a plan or
        // participation change recomputes both lists.
        var stationRoutingChanged = stationModel.SensorPlateParticipation;
        // ToCollection turns each change set into a full snapshot, and CombineLatest waits until
        // devices, setup, plan and participation have each emitted once before the first rebuild.
        _sub.Add(
            forcePlateDevicesModel.Devices.Connect().ToCollection().Do(a =>
            {
                // Logs every device in the snapshot on each change, not only the newly added ones.
                foreach (var d in a)
                {
                    Log.Model.Debug($"Change in ForcePlate device model, address of new device: {d.Address}");
                }
            }).CombineLatest(deviceSetupModel.Setup, captureRoutingPlanChanged, stationRoutingChanged,
                    (devices, setup, plan, participation) =>
                    {
                        // The result is applied with EditDiff keyed on device identifier, so
                        // devices that are still present are kept and only additions and removals
                        // are emitted.
                        return BuildFpCaptureDevices(devices, setup, plan, participation);
                    })
                .Subscribe(v => { ForcePlatesList.EditDiff(v, ForcePlateDeviceWithInfo.DeviceIdentifierComparer); }));


        // === PRESSURE Pad ===
        _sub.Add(
            pressurePadDevicesModel.Devices.Connect().ToCollection().Do(a =>
            {
                foreach (var d in a)
                {
                    Log.Model.Debug($"Change in PressurePad device model, address of new device: {d.Address}");
                }
            }).CombineLatest(deviceSetupModel.Setup, captureRoutingPlanChanged, stationRoutingChanged,
                    (devices, setup, plan, participation) => BuildPpCaptureDevices(devices, setup, plan, participation))
                .Subscribe(v => { PressurePadsList.EditDiff(v, PressurePadDeviceWithInfo.DeviceIdentifierComparer); }));


        // ObservableChangeSet.Create subscribes to the trigger model when the list is built, and
        // that subscription lives as long as the resulting list.
        _audioDevicesList = DynamicData.ObservableChangeSet.Create<IAudioDevice>(l => audioTriggerDeviceModel.WhenAnyValue(v => v.AudioDevice).Subscribe(v =>
        {
            l.Edit(c =>
            {
                // Clear then Add inside one Edit replaces the entry in a single change set;
                // whatever value is reported, including null, becomes the one entry.
                c.Clear();
                c.Add(v);
            });
        })).AsObservableList();
    }

    /// <summary>
    /// Computes the set of ForcePlate devices to expose based on the current plan
    /// and station participation.
    ///
    /// Semantics:
    /// 1. Exact routing active: return the devices the plan names (see <see cref="BuildFpFromPlan"/>).
    ///    Routes that didn't resolve to a connected device are silently dropped.
    /// 2. Exact routing not active: empty when station participation is None; otherwise
    ///    all connected devices.
    /// </summary>
    internal static IEnumerable<ForcePlateDeviceWithInfo> BuildFpCaptureDevices(
        IReadOnlyCollection<IForcePlateDevice> devices,
        DeviceSetup setup,
        CaptureRoutingPlan plan,
        SensorPlateParticipation participation)
    {
        // Example: a plan without exact routing and participation None gives no plates even if
        // three are connected; any other participation gives all three through TransformFp.
        if (!CaptureRoutingDecision.IsExactRoutingActive(plan))
        {
            return participation == SensorPlateParticipation.None
                ? Enumerable.Empty<ForcePlateDeviceWithInfo>()
                : DevicesToCaptureModel.TransformFp(setup, devices);
        }

        return BuildFpFromPlan(plan, devices, setup);
    }

    /// <summary>
    /// See <see cref="BuildFpCaptureDevices"/> — same semantics apply for PP.
    /// </summary>
    internal static IEnumerable<PressurePadDeviceWithInfo> BuildPpCaptureDevices(
        IReadOnlyCollection<IPressurePadDevice> devices,
        DeviceSetup setup,
        CaptureRoutingPlan plan,
        SensorPlateParticipation participation)
    {
        if (!CaptureRoutingDecision.IsExactRoutingActive(plan))
        {
            return participation == SensorPlateParticipation.None
                ? Enumerable.Empty<PressurePadDeviceWithInfo>()
                : DevicesToCaptureModel.TransformPp(setup, devices);
        }

        return BuildPpFromPlan(plan, devices, setup);
    }

    /// <summary>
    /// Returns the set of ForcePlate devices that should be exposed based on the current plan.
    /// Returns empty when the plan is blocked (BlockingReason != None); otherwise holds exactly
    /// the plan-named devices that are connected and have setup info. No station-membership
    /// filter is applied here on top.
    /// </summary>
    internal static IEnumerable<ForcePlateDeviceWithInfo> BuildFpFromPlan(
        CaptureRoutingPlan plan,
        IReadOnlyCollection<IForcePlateDevice> connectedFp,
        DeviceSetup setup)
    {
        // Exact: no silent fallback. Any route that didn't resolve is dropped here.
        // (Standby is handled by BuildFpCaptureDevices before this is called.) Reset the wildcard
        // flag synchronously so callers read it immediately after this returns; the iteration below
        // is lazy and could otherwise overwrite the flag at a later time.
        DevicesToCaptureModel.LastTransformUsedWildcard = false;
        // The split exists so the flag reset above runs eagerly; the Core iterator body runs only
        // when the result is enumerated, and it runs again on each enumeration.
        return BuildFpFromPlanCore(plan, connectedFp, setup);
    }

    private static IEnumerable<ForcePlateDeviceWithInfo> BuildFpFromPlanCore(
        CaptureRoutingPlan plan,
        IReadOnlyCollection<IForcePlateDevice> connectedFp,
        DeviceSetup setup)
    {
        // A blocked plan yields nothing, even for routes that would otherwise resolve.
        if (plan.BlockingReason != CaptureBlockingReason.None)
        {
            yield break;
        }

        // Keyed by the string form of each connected device's identifier, so route.DeviceId is
        // matched case-insensitively.
        var connectedById = BuildFirstWinsLookup(connectedFp, d => d.Identifier.ToStringId());

        // Output order follows plan.Routes, not the connected list; a device named by two force
        // plate routes is yielded twice.
        foreach (var route in plan.Routes)
        {
            if (route.Kind != DeviceKind.ForcePlate) continue;
            if (!connectedById.TryGetValue(route.DeviceId, out var device)) continue;
            // Routes whose device has no matching setup entry are skipped.
            var info = FindFpInfo(route, device, setup);
            if (info == null) continue;

            var fpInfo = new ForcePlateInfo(
                device.Identifier,
                device.Address,
                info.Version,
                info.CenterPosition,
                info.Anchor,
                info.RotationCcw,
                info.Orientation,
                info.Name,
                info.Id,
                info.LayoutDeviceId);
            // Missing-info devices are dropped (we can't lay them out in the view) — silent fallback
            // would otherwise pass through unrouted devices the operator hadn't yet set up.
            yield return new ForcePlateDeviceWithInfo(device, fpInfo)
            {
                RouteLayoutPositionId = route.LayoutPositionId,
                RoutedByPlan = true,
            };
        }
    }

    internal static IEnumerable<PressurePadDeviceWithInfo> BuildPpFromPlan(
        CaptureRoutingPlan plan,
        IReadOnlyCollection<IPressurePadDevice> connectedPp,
        DeviceSetup setup)
    {
        // Here a null setup is rejected before any route is read, so FindPpInfo can assume setup
        // is non-null.
        if (plan.BlockingReason != CaptureBlockingReason.None || setup == null)
        {
            yield break;
        }

        var connectedById = BuildFirstWinsLookup(connectedPp, d => d.Identifier.ToStringId());

        foreach (var route in plan.Routes)
        {
            if (route.Kind != DeviceKind.PressurePad) continue;
            if (!connectedById.TryGetValue(route.DeviceId, out var device)) continue;

            var info = FindPpInfo(route, device, setup);
            if (info == null) continue;

            var ppInfo = new PressurePadInfo(
                device.Identifier,
                device.Address,
                info.Version,
                info.CenterPosition,
                info.Anchor,
                info.RotationCcw,
                info.Orientation,
                info.Name,
                info.Id,
                info.LayoutDeviceId);
            // The matched setup entry's own layout id takes precedence; route.LayoutPositionId is
            // used only when the entry's LayoutDeviceId equals Guid.Empty. By contrast, the force
            // plate path always uses the route's value.
            var routedLayoutId = info.LayoutDeviceId != Guid.Empty ? info.LayoutDeviceId : route.LayoutPositionId;
            yield return new PressurePadDeviceWithInfo(device, ppInfo)
            {
                RouteLayoutPositionId = routedLayoutId,
                RoutedByPlan = true,
            };
        }
    }

    /// <summary>
    /// Tries in order: the entry at the route's layout position, a same-type entry with an equal
    /// identifier, a same-type entry with the placeholder identifier literal, then the sole entry
    /// of that type. Example: two same-type entries that neither match nor use the placeholder give
    /// null.
    /// </summary>
    private static PressurePadInfo FindPpInfo(DeviceRoute route, IPressurePadDevice device, DeviceSetup setup)
    {
        if (route.LayoutPositionId.HasValue)
        {
            var byLayout = setup.PressurePads.FirstOrDefault(pp => pp.LayoutDeviceId == route.LayoutPositionId.Value);
            if (byLayout != null) return byLayout;
        }

        // ToList materialises the type filter once, because it is searched twice and counted
        // afterwards.
        var byType = setup.PressurePads.Where(pp => pp.Identifier.Type.Equals(device.Identifier.Type)).ToList();
        var byId = byType.FirstOrDefault(pp => pp.Identifier.Identifier == device.Identifier.Identifier);
        if (byId != null) return byId;

        var byPlaceholder = byType.FirstOrDefault(pp => pp.Identifier.Identifier == "PressurePadIdentifier-NotSet");
        if (byPlaceholder != null) return byPlaceholder;

        return byType.Count == 1 ? byType[0] : null;
    }

    /// <summary>
    /// Generic so both device kinds share the same lookup construction.
    /// </summary>
    private static Dictionary<string, TDevice> BuildFirstWinsLookup<TDevice>(
        IReadOnlyCollection<TDevice> devices,
        Func<TDevice, string> idOf)
    {
        // StringComparer.OrdinalIgnoreCase protects against any path that ends up
        // normalising device ids differently.
        var lookup = new Dictionary<string, TDevice>(devices.Count, StringComparer.OrdinalIgnoreCase);
        foreach (var d in devices)
        {
            // TryAdd: first device with a given id wins.
            lookup.TryAdd(idOf(d), d);
        }
        return lookup;
    }

    /// <summary>
    /// Unlike FindPpInfo, this has no placeholder or single-entry fallback, so a plate with no
    /// matching layout or (Type, Identifier) entry is dropped.
    /// </summary>
    private static ForcePlateInfo FindFpInfo(DeviceRoute route, IForcePlateDevice device, DeviceSetup setup)
    {
        // A null setup is handled here because BuildFpFromPlanCore does not check for it.
        if (setup is null) return null;

        if (route.LayoutPositionId.HasValue)
        {
            var byLayout = setup.ForcePlates.FirstOrDefault(fp => fp.LayoutDeviceId == route.LayoutPositionId.Value);
            if (byLayout != null) return byLayout;
        }

        // Match by (Type, Identifier) — NOT full identifier equality.
        return setup.ForcePlates.FirstOrDefault(fp =>
            fp.Identifier.Type == device.Identifier.Type &&
            fp.Identifier.Identifier == device.Identifier.Identifier);
    }

    public override void Dispose()
    {
        // The flag is set in finally, so a throw partway through still marks the object disposed,
        // and later calls skip the remaining disposals.
        if (_isDisposed) return;
        try
        {
            // The subscriptions that write into ForcePlatesList and PressurePadsList end before
            // base.Dispose runs.
            _audioDevicesList.Dispose();
            _sub.Dispose();
            VideoDevices.Dispose();
            LaunchMonitors.Dispose();
            base.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public override IObservableList<ILaunchMonitorDevice> LaunchMonitors { get; }
    public override IObservableList<IVideoDeviceModelDevice> VideoDevices { get; }
    /// <summary>
    /// Hands the private single-entry audio list to the base class through the protected override.
    /// </summary>
    protected override IObservableList<IAudioDevice> AudioDevicesList => _audioDevicesList;
}
