/*
 * Pairs a force plate device with its ForcePlateInfo and optional routing data in a read-only
 * value type. Equality and hashing use the device's Identifier, the Info, the route slot and the
 * plan flag. A separate comparer uses only Info's LayoutDeviceId in place of the whole Info.
 * Validate checks that the device and its Info agree on identifier, address and rotation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Collect.Core.ForcePlate;
using TelnoRen.Model.Setup;

namespace TelnoRen.Model.Capture.BusinessLogic;

[DebuggerDisplay("{Info}")]
public readonly struct ForcePlateDeviceWithInfo : IEquatable<ForcePlateDeviceWithInfo>, IValidate
{
	public ForcePlateDeviceWithInfo(IForcePlateDevice device, ForcePlateInfo info)
	{
		// Only the device is rejected when null; a null Info is accepted here and reported later
		// by Validate.
		Device = device ?? throw new ArgumentNullException(nameof(device));
		Info = info;
	}

	public IForcePlateDevice Device { get; }

	public ForcePlateInfo Info { get; }

	/// <summary>
	/// The route-layout slot this forceplate is activated in.
	/// Null for unrouted hardware.
	/// </summary>
	public Guid? RouteLayoutPositionId { get; init; }

	/// <summary>
	/// Whether this hardware was committed to the capture session by the plan-driven routing
	/// decision. False on devices built outside the capture-setup pipeline.
	/// </summary>
	public bool RoutedByPlan { get; init; }

	public bool Equals(ForcePlateDeviceWithInfo other)
	{
		// Devices are matched by Identifier, not by reference, so two wrappers around different
		// device objects with the same Identifier and equal other values are equal.
		return Equals(Device.Identifier, other.Device.Identifier) &&
		       Equals(Info, other.Info) &&
		       RouteLayoutPositionId == other.RouteLayoutPositionId &&
		       RoutedByPlan == other.RoutedByPlan;
	}

	public override bool Equals(object? obj)
	{
		return obj is ForcePlateDeviceWithInfo other && Equals(other);
	}

	public override int GetHashCode()
	{
		// Hashes the same four values Equals compares, so equal values always hash alike.
		return HashCode.Combine(Device.Identifier, Info, RouteLayoutPositionId, RoutedByPlan);
	}

	public void Validate()
	{
		var sb = new StringBuilder();

		if (Info is null)
		{
			sb.AppendLine("Info is null");
		}

		// Throws before the remaining checks because each of them reads members of Info.
		if (sb.Length > 0)
		{
			throw new ValidationException(string.Format(CultureInfo.InvariantCulture, "Failed to pass validation: {0}", sb));
		}

		if (!Device.Identifier.Equals(Info.Identifier))
		{
			sb.AppendLine($"Device.Identifier is not equal to Info.Identifier. Device.Identifier: {Device.Identifier}, Info.Identifier: {Info.Identifier}");
		}

		if (!Device.Address.Equals(Info.Address))
		{
			sb.AppendLine($"Device.Address is not equal to Info.Address. Device.Address: {Device.Address}, Info.Address: {Info.Address}");
		}

		// Allows a difference of up to 1 against Info's rotation in degrees: 90 vs 90.8 passes,
		// while 90 vs 91.5 fails.
		if (System.Math.Abs(Device.RotateCcw - Info.RotationCcw.Degrees) > 1)
		{
			sb.AppendLine($"Device.RotateCcw is not equal to Info.RotateCcw. Device.RotateCcw: {Device.RotateCcw}, Info.RotateCcw: {Info.RotationCcw}");
		}

		// Every mismatch is collected first, so one exception lists all of them.
		if (sb.Length > 0)
		{
			throw new ValidationException(string.Format(CultureInfo.InvariantCulture, "Failed to pass validation: {0}", sb));
		}
	}

	public static readonly IEqualityComparer<ForcePlateDeviceWithInfo> DeviceIdentifierComparer = new DeviceIdentifierEqualityComparer();

	private sealed class DeviceIdentifierEqualityComparer : IEqualityComparer<ForcePlateDeviceWithInfo>
	{
		public bool Equals(ForcePlateDeviceWithInfo x, ForcePlateDeviceWithInfo y)
		{
			// The null-conditional reads let two null Infos match, since both give a null
			// LayoutDeviceId.
			return x.Device.Identifier.Equals(y.Device.Identifier) &&
			       x.Info?.LayoutDeviceId == y.Info?.LayoutDeviceId &&
			       x.RouteLayoutPositionId == y.RouteLayoutPositionId &&
			       x.RoutedByPlan == y.RoutedByPlan;
		}

		public int GetHashCode(ForcePlateDeviceWithInfo obj)
		{
			return HashCode.Combine(obj.Device.Identifier, obj.Info?.LayoutDeviceId, obj.RouteLayoutPositionId, obj.RoutedByPlan);
		}
	}
}
