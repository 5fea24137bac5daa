/*
 * Reads the camera's timestamp counter and converts it to a TimeSpan for the base strategy, which
 * pairs it with a precision clock. The transport layer selects the latch and value nodes as well
 * as the time context: GigE devices use a tick frequency in hertz, USB devices a tick length in
 * nanoseconds. The public constructor builds the context first because the base constructor needs
 * it, so an unsupported transport fails there before the node switch runs.
 */
using MelraLin.Video.Common;
using MelraLin.Video.GenICam;
using MelraLin.Video.GenICam.GenApi;
using MvCamCtrl.NET;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;
using MelraLin.Utils.Extensions;
using System.Runtime.CompilerServices;
using MelraLin.Video.MVS.Settings;

namespace MelraLin.Video.MVS;

internal sealed class TimestampStrategy : SimpleCameraSystemTimeOffsetTimestampStrategy<ulong>
{

	public TimestampStrategy(Ref<IPrecisionClock> clock, MyCamera camera, OpenScope openScope) : this(clock, camera, openScope, CreateTimeContext(camera, openScope))
	{
	}

	TimestampStrategy(Ref<IPrecisionClock> clock, MyCamera camera, OpenScope openScope, ITimestampContext<UInt64> timeContext) : base(clock.Value, timeContext)
	{
		ArgumentNullException.ThrowIfNull(camera);
		_clock = clock;
		_timeContext = timeContext;

		IIntegerType timestampValue;
		ICommandType timestampControlLatch;
		// Each supported transport sets both locals; any other type throws NotSupportedException
		// with the type code attached.
		switch (openScope.DeviceInfo.nTLayerType)
		{
			case MyCamera.MV_GIGE_DEVICE: //GigE
				timestampControlLatch = openScope.GenApiDescription.GetCommand("GevTimestampControlLatch");
				timestampValue = openScope.GenApiDescription.GetInteger("GevTimestampValue");
				break;
			case MyCamera.MV_USB_DEVICE: //USB
				timestampControlLatch = openScope.GenApiDescription.GetCommand("DeviceTimestampLatch");
				timestampValue = openScope.GenApiDescription.GetInteger("DeviceTimestamp");
				break;
			default: throw new NotSupportedException("Camera type not supported") { }.AddData(openScope.DeviceInfo.nTLayerType, "openScope.DeviceInfo.nTLayerType");
		}

		_latchCommandNode = new SettingNodeCommand(camera, timestampControlLatch, openScope.GenApiDescription, openScope.GenApiTypeInvalidationCache);
		_timeStampValueNode = new SettingNodeInteger(camera, timestampValue, openScope.GenApiDescription, openScope.GenApiTypeInvalidationCache);
	}

	/// <summary>
	/// Converts a camera timestamp tick value to a <see cref="TimeSpan"/>.
	/// </summary>
	/// <param name="cameraTimestamp">The <c>ulong</c> value that has been read from the camera</param>
	public TimeSpan ParseCameraTime(ulong cameraTimestamp)
	{
		// Converts with the same context the base strategy was given, without latching or reading
		// the camera.
		return _timeContext.ParseCameraTime(cameraTimestamp);
	}

	readonly SettingNodeCommand _latchCommandNode;
	readonly SettingNodeInteger _timeStampValueNode;

	protected override TimeSpan ReadTimeStampFromCamera(ITimestampContext<ulong> timestampContext)
	{
		// The latch has to run before the read so that the value node holds the counter at this
		// instant.
		_latchCommandNode.Execute();
		var ularTimeStamp = (ulong)_timeStampValueNode.Value;
		return timestampContext.ParseCameraTime(ularTimeStamp);
	}

	private static ITimestampContext<ulong> CreateTimeContext(MyCamera camera, OpenScope openScope)
	{
		switch (openScope.DeviceInfo.nTLayerType)
		{
			case MyCamera.MV_GIGE_DEVICE: return new TimeContextGigE(camera, openScope); //GigE
			case MyCamera.MV_USB_DEVICE: return new TimeContextUSB3(camera, openScope); //USB
			default: throw new NotSupportedException("This camera type is not supported") { }.AddData(openScope.DeviceInfo.nTLayerType, "openScope.DeviceInfo.nTLayerType");
		}
	}

	readonly Ref<IPrecisionClock> _clock;
	private readonly ITimestampContext<ulong> _timeContext;
	bool _isDisposed;

	internal sealed class TimeContextGigE : ITimestampContext<ulong>
	{
		public TimeContextGigE(MyCamera camera, OpenScope openScope)
		{
			var tickFreq = openScope.GenApiDescription.GetInteger("GevTimestampTickFrequency");
			var mvccIntvalueEx = new MyCamera.MVCC_INTVALUE_EX();
			VideoExceptionMVS.ThrowIfError(camera.MV_CC_GetIntValueEx_NET(tickFreq.Name, ref mvccIntvalueEx), nameof(camera.MV_CC_GetIntValueEx_NET));
			// The frequency is read once at construction; later changes on the camera are not
			// picked up.
			_tickFreq = mvccIntvalueEx.nCurValue;
		}

		public TimeSpan ParseCameraTime(ulong cameraTimestamp)
		{
			// Ticks = timestamp × 10,000,000 / frequency, computed in UInt128 so the product
			// cannot overflow. At 125,000,000 Hz a timestamp of 250,000,000 gives 20,000,000
			// ticks, or 2 s. A frequency of 0 makes the division throw DivideByZeroException.
			return TimeSpan.FromTicks((long)(((UInt128)cameraTimestamp * (UInt128)TimeSpan.TicksPerSecond) / (UInt128)(ulong)_tickFreq));
		}

		/// <summary>Tick frequency of Timestamp, unit HZ</summary>
		private readonly long _tickFreq;

	}

	internal sealed class TimeContextUSB3 : ITimestampContext<ulong>
	{
		public TimeContextUSB3(MyCamera camera, OpenScope openScope)
		{
			// The USB node name differs from GigE, and its value is the duration of one tick in
			// nanoseconds rather than a tick frequency.
			var tickFreq = openScope.GenApiDescription.GetInteger("DeviceTimestampIncrement");
			var mvccIntvalueEx = new MyCamera.MVCC_INTVALUE_EX();
			VideoExceptionMVS.ThrowIfError(camera.MV_CC_GetIntValueEx_NET(tickFreq.Name, ref mvccIntvalueEx), nameof(camera.MV_CC_GetIntValueEx_NET));
			_tickFreq = mvccIntvalueEx.nCurValue;
		}

		public TimeSpan ParseCameraTime(ulong cameraTimestamp)
		{
			// Ticks = timestamp × increment in ns / 100, since one TimeSpan tick is 100 ns. With
			// an 8 ns increment, 1,000,000 counts give 80,000 ticks, or 8 ms. UInt128 keeps the
			// product from overflowing.
			return TimeSpan.FromTicks((long)(((UInt128)cameraTimestamp * (UInt128)(ulong)_tickFreq) / (UInt128)(ulong)TimeSpan.NanosecondsPerTick));
		}

		/// <summary>Duration of one Timestamp tick, unit ns</summary>
		private readonly long _tickFreq;
	}

}
