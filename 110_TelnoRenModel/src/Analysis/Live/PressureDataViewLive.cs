/*
 * Turns each sample a pressure pad buffer reports into a live pressure pad view and raises it
 * through PressureView. The pad's layout entry is looked up once, in the constructor. Each sample
 * then goes to PressurePadView.CreateLive together with that entry, the device settings, the
 * version, the layout and debug settings, and the latest left-handed flag. The left-handed flag is
 * kept current by an observable subscription. Dispose detaches from the buffer, ends that
 * subscription and clears the event.
 */
using System;
using System.Linq;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.Live;

/// <summary>
/// Live view of one pressure pad: every sample the pad's buffer reports is filtered (device,
/// version or debug filter) and placed in the active layout as a pressure pad view, raised through
/// PressureView.
/// </summary>
public sealed class PressureDataViewLive : IDisposable
{
    private readonly IPressureDataBuffer _buffer;
    private readonly PressurePadDeviceSettings _deviceSettings;
    private readonly DeviceLayoutSetting _activeLayout;
    private readonly PressurePadVersion _pressurePadVersion;
    private readonly IPressurePadLayout _pressurePadLayout;
    private readonly DebugSettings _debugSettings;
    /// <summary>
    /// Null when no layout entry matches the route slot or the identifier; it is passed to
    /// CreateLive as it is.
    /// </summary>
    private readonly PressurePadSettings? _pressurePadSettings;
    private readonly IDisposable _leftHandedSubscription;
    /// <summary>
    /// Written by the leftHanded subscription and read once per sample without a lock; volatile
    /// makes each sample see the latest value written.
    /// </summary>
    private volatile bool _isLeftHanded;
    private bool _isDisposed;

    public PressureDataViewLive(
        IPressureDataBuffer buffer,
        PressurePadIdentifier identifier,
        PressurePadDeviceSettings deviceSettings,
        DeviceLayoutSetting activeLayout,
        PressurePadVersion pressurePadVersion,
        IPressurePadLayout pressurePadLayout,
        DebugSettings debugSettings,
        IObservable<bool> leftHanded,
        Guid? routeLayoutPositionId,
        bool routedByPlan)
    {
        _buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
        _deviceSettings = deviceSettings ?? throw new ArgumentNullException(nameof(deviceSettings));
        _activeLayout = activeLayout ?? throw new ArgumentNullException(nameof(activeLayout));
        _pressurePadVersion = pressurePadVersion ?? throw new ArgumentNullException(nameof(pressurePadVersion));
        _pressurePadLayout = pressurePadLayout ?? throw new ArgumentNullException(nameof(pressurePadLayout));
        _debugSettings = debugSettings ?? throw new ArgumentNullException(nameof(debugSettings));
        ArgumentNullException.ThrowIfNull(leftHanded);
        Identifier = identifier;

        // A source routed by the plan sits on its layout slot; otherwise the layout entry is the
        // one holding this pad's identifier.
        _pressurePadSettings = routedByPlan && routeLayoutPositionId.HasValue
            ? activeLayout.PressurePads.FirstOrDefault(v => v.LayoutDeviceId == routeLayoutPositionId.Value)
            : activeLayout.PressurePads.FirstOrDefault(v => v.Identifier?.Equals(identifier) ?? false);

        _leftHandedSubscription = leftHanded.Subscribe(v => _isLeftHanded = v);
        // The buffer handler is attached last, after every field is set, so no sample can reach a
        // half-built instance.
        _buffer.LastDataSample += OnLastDataSample;
    }

    /// <summary>Raised for every sample, with the filtered sample as a view in the active layout.</summary>
    public event Action<IPressurePadView>? PressureView;

    public PressurePadIdentifier Identifier { get; }

    private void OnLastDataSample(PressureSample sample)
    {
        // A sample arriving after Dispose has set the flag is dropped, not raised to handlers that
        // are being cleared.
        if (_isDisposed || sample == null) return;

        PressurePadView? view;
        try
        {
            // The single sample is wrapped in a one-element array; a null view from CreateLive is
            // not raised.
            view = PressurePadView.CreateLive(_deviceSettings, [sample], Identifier, _isLeftHanded, _pressurePadVersion,
                _pressurePadSettings, _activeLayout, _pressurePadLayout, _debugSettings);
        }
        catch (Exception e)
        {
            // A failing sample is logged and skipped, and the handler returns normally, so later
            // samples are still handled.
            Log.Model.Error(e, $"PressureDataViewLive: creating the view of {Identifier} failed");
            return;
        }

        if (view != null)
        {
            PressureView?.Invoke(view);
        }
    }

    public void Dispose()
    {
        if (_isDisposed) return;
        // The flag is set before detaching, so a handler call still in progress drops its sample.
        _isDisposed = true;
        _buffer.LastDataSample -= OnLastDataSample;
        _leftHandedSubscription.Dispose();
        PressureView = null;
    }
}
