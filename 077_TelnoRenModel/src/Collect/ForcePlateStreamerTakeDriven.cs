/*
 * Replays force-plate samples recorded in a take as if a device were streaming them. GetRawFrames
 * hands the base class the take's full sample list. Read asks the base for the frames that match
 * the current clock and tags them with the data version captured at construction and with the
 * identifier.
 */
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MotionCatalyst.Logging;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Utilities.Time;
using System;
using System.Collections.Generic;
using System.Linq;
using ForcePlateDataVersion = MelraLin.Collect.Core.ForcePlate.ForcePlateDataVersion;

namespace TelnoRen.Model.Collect
{
	/// <summary>
	/// Fake forceplate driven by take playback data.
	/// </summary>
	public sealed class ForcePlateStreamerTakeDriven : StreamerTakeDrivenBase<RawForceSample>, IForcePlateStreamer
	{
		private readonly ForceData _forceData;

		private readonly ForcePlateDataVersion _forceDataVersion;

		private bool _isDeviceConnected;

		public ForcePlateStreamerTakeDriven(
			IPrecisionClockFactory clockFactory,
			ITakePlaybackDriver takePlaybackDriver,
			ForceData forceData) : base(clockFactory, takePlaybackDriver)
		{
			ArgumentNullException.ThrowIfNull(clockFactory);

			_forceData = forceData ?? throw new ArgumentNullException(nameof(forceData));
			// This goes through the setter, and the field starts false, so constructing the object
			// logs one connected-state change.
			IsDeviceConnected = true;
			_forceDataVersion = forceData.Version;
		}

		public ForcePlateAddress Address => new ForcePlateAddress(
			address: _takePlaybackDriver.TakeFilePath.FullName ?? "", DeviceType);

		/// <summary>
		/// Falls back to the enum default when the take has no sensor plate version or that version
		/// has no force plate.
		/// </summary>
		public ForcePlateDeviceType DeviceType => _takePlaybackDriver.SensorPlateVersion?.ForcePlate?.MeasurementDeviceType ?? default;

		/// <summary>
		/// Null under the same conditions as DeviceType's fallback, so Read can pass a null
		/// identifier. Otherwise the name is fixed and only the device type varies.
		/// </summary>
		public ForcePlateIdentifier? Identifier => _takePlaybackDriver.SensorPlateVersion?.ForcePlate is { } forcePlate
			? new ForcePlateIdentifier(identifier: "Take Driven Force Plate Device 001", forcePlate.MeasurementDeviceType)
			: null;

		public bool IsDeviceConnected
		{
			get => _isDeviceConnected;
			set
			{
				// Returning on an equal value means the debug log records only real changes.
				if (_isDeviceConnected == value)
					return;

				Log.Collect.Debug($"{Identifier} connected state: {value}");
				_isDeviceConnected = value;
			}
		}

		public bool Ready => _takePlaybackDriver != null;

		public ZeroLevelMethod ZeroLevelMethod => ZeroLevelMethod.ZeroForce;

		public RawForceSampleList? Read(TimeSpan timeout)
		{
			// Without a clock there is no playback time to choose frames for, so nothing is
			// returned.
			if (Clock is null)
			{
				return null;
			}

			IReadOnlyList<RawForceSample> frames = GetFrames(Clock);

			return new RawForceSampleList(_forceDataVersion, Identifier, frames);
		}

		protected override IReadOnlyList<RawForceSample> GetRawFrames()
			=> _forceData.GetFrames().AsEnumerable().ToList().AsReadOnly();
	}
}
