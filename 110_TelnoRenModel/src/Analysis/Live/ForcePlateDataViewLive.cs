using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis;
using UnitsNet;
using ForceSample = MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate.ForceSample;

namespace TelnoRen.Model.Analysis.Live;

/// <summary>
/// Live view of one force plate: every batch the plate's buffer delivers is turned into a force
/// plate view placed in the active layout (tilt and layout rotation applied) and raised through
/// DataReceived. The buffer already rotates the samples by the plate's own rotation.
/// </summary>
public sealed class ForcePlateDataViewLive : IDisposable
{
    private readonly IForcePlateDataBuffer _buffer;
    private readonly DeviceLayoutSetting _activeLayout;
    private readonly ISensorPlateVersion _sensorPlateVersion;
    private readonly IDisposable _leftHandedSubscription;
    private volatile bool _isLeftHanded;
    private bool _isDisposed;

    public ForcePlateDataViewLive(
        IForcePlateDataBuffer buffer,
        ForcePlateDeviceSettings deviceSettings,
        DeviceLayoutSetting activeLayout,
        IObservable<bool> leftHanded,
        ForcePlateIdentifier identifier,
        ISensorPlateVersion sensorPlateVersion,
        Guid? routeLayoutPositionId,
        bool routedByPlan)
    {
        _buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
        _activeLayout = activeLayout ?? throw new ArgumentNullException(nameof(activeLayout));
        _sensorPlateVersion = sensorPlateVersion ?? throw new ArgumentNullException(nameof(sensorPlateVersion));
        ArgumentNullException.ThrowIfNull(leftHanded);
        Identifier = identifier;

        // A source routed by the plan sits on its layout slot; otherwise the layout entry is the
        // one holding this plate's identifier (none found: Guid.Empty, the view then uses defaults).
        LayoutDeviceId = routedByPlan && routeLayoutPositionId.HasValue
            ? routeLayoutPositionId.Value
            : activeLayout.ForcePlates.FirstOrDefault(v => v.Identifier?.Equals(identifier) ?? false)?.LayoutDeviceId ?? Guid.Empty;

        _leftHandedSubscription = leftHanded.Subscribe(v => _isLeftHanded = v);
        _buffer.DataReceived += OnDataReceived;
    }

    /// <summary>Raised for every batch of samples, with the batch as a view in the active layout.</summary>
    public event Action<IForcePlateView?>? DataReceived;

    public ForcePlateIdentifier Identifier { get; }

    public Guid LayoutDeviceId { get; }

    private void OnDataReceived(IReadOnlyList<ForceSample> samples)
    {
        if (_isDisposed || samples == null || samples.Count == 0) return;

        IForcePlateView? view;
        try
        {
            view = ForcePlateView.Create(samples, Angle.Zero, Identifier, LayoutDeviceId, _activeLayout, _sensorPlateVersion, _isLeftHanded);
        }
        catch (Exception e)
        {
            Log.Model.Error(e, $"ForcePlateDataViewLive: creating the view of {Identifier} failed");
            return;
        }

        DataReceived?.Invoke(view);
    }

    public void Dispose()
    {
        if (_isDisposed) return;
        _isDisposed = true;
        _buffer.DataReceived -= OnDataReceived;
        _leftHandedSubscription.Dispose();
        DataReceived = null;
    }
}
