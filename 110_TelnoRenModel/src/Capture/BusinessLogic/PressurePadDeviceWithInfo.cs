using System;
using System.Collections.Generic;
using System.Diagnostics;
using MelraLin.Collect.Core.PressurePad;
using TelnoRen.Model.Setup;


namespace TelnoRen.Model.Capture.BusinessLogic;

/// <summary>
/// Represents a pressure pad device together with its per-instance setup information.
/// This is an immutable value.
/// </summary>
[DebuggerDisplay("{Info}")]
public readonly struct PressurePadDeviceWithInfo : IEquatable<PressurePadDeviceWithInfo>
{
    public PressurePadDeviceWithInfo(IPressurePadDevice device, PressurePadInfo info)
    {
        // Device must be non-null because equality and hashing read Device.Identifier without a
        // null check; Info is not checked and may be null.
        Device = device ?? throw new ArgumentNullException(nameof(device));
        Info   = info;
    }

    public IPressurePadDevice Device { get; }

    public PressurePadInfo Info { get; }

    /// <summary>
    /// Gets or initializes the layout position ID to which this pad is routed,
    /// or <c>null</c> if it is not routed in the current layout.
    /// </summary>
    public Guid? RouteLayoutPositionId { get; init; }

    /// <summary>
    /// Gets or initializes a value indicating whether this pad is routed according to the universal plan.
    /// </summary>
    public bool RoutedByPlan { get; init; }

    /// <summary>
    /// Devices compare by Identifier only, so two different device objects reporting the same
    /// identifier count as equal; Info uses its own Equals.
    /// </summary>
    public bool Equals(PressurePadDeviceWithInfo other)
        => object.Equals(Device.Identifier, other.Device.Identifier)
        && object.Equals(Info, other.Info)
        && RouteLayoutPositionId == other.RouteLayoutPositionId
        && RoutedByPlan == other.RoutedByPlan;

    public override bool Equals(object obj)
        => obj is PressurePadDeviceWithInfo other && Equals(other);

    /// <summary>
    /// Hashes the same four values that Equals compares, so equal values always produce equal hash
    /// codes.
    /// </summary>
    public override int GetHashCode()
        => HashCode.Combine(Device.Identifier, Info, RouteLayoutPositionId, RoutedByPlan);

    /// <summary>
    /// Equality comparer that compares the <see cref="IPressurePadDevice.Identifier"/>,
    /// the layout device ID of the info, the route layout position ID and the plan routing flag.
    /// </summary>
    public static readonly IEqualityComparer<PressurePadDeviceWithInfo> DeviceIdentifierComparer =
        new DeviceIdentifierEqualityComparer();



    /// <summary>
    /// Differs from the default equality only in comparing Info by LayoutDeviceId instead of by the
    /// whole Info, so other changes to the setup info are ignored.
    /// </summary>
    private sealed class DeviceIdentifierEqualityComparer : IEqualityComparer<PressurePadDeviceWithInfo>
    {
        /// <summary>
        /// A null Info on both sides compares equal, since both sides lift to a null
        /// LayoutDeviceId.
        /// </summary>
        public bool Equals(PressurePadDeviceWithInfo x, PressurePadDeviceWithInfo y)
            => x.Device.Identifier.Equals(y.Device.Identifier)
            && x.Info?.LayoutDeviceId == y.Info?.LayoutDeviceId
            && x.RouteLayoutPositionId == y.RouteLayoutPositionId
            && x.RoutedByPlan == y.RoutedByPlan
            ;

        /// <summary>
        /// Hashes LayoutDeviceId rather than Info to stay consistent with this comparer's Equals.
        /// </summary>
        public int GetHashCode(PressurePadDeviceWithInfo obj)
            => HashCode.Combine(
                obj.Device.Identifier,
                obj.Info?.LayoutDeviceId,
                obj.RouteLayoutPositionId,
                obj.RoutedByPlan
            );
    }
}
