/*
 * Holds decoded Foresight launch-monitor messages. A base record fixes the event kind, shot ID,
 * monitor index and local arrival time, and one sealed subclass per message kind adds public
 * measurement fields. Each subclass has a constructor that takes only the IDs. Shot, spin and
 * head-measurement data also have a constructor that copies an SDK struct: each number passes
 * through Sanitize, and 0 is stored where that yields no value. ForesightDataHelper matches these
 * records to a shot by ShotID before reading them.
 */
using MelraLin.Collect.Core.LaunchMonitor;

namespace MelraLin.Collect.ForesightGC2;

/// <summary>
/// Base of every message record; its readonly fields are fixed at construction, so only the
/// subclasses' public measurement fields can change afterwards.
/// </summary>
public class ForesightData
{
	/// <summary>
	///     Which type of event: shot, hmt, impactscreen, ...
	/// </summary>
	public readonly SimulatorEventId EventID;

	/// <summary>
	///     Foresight LM Index
	/// </summary>
	public readonly int LMIndex;

	/// <summary>
	/// Local wall-clock time at which the record was built, not a time reported by the device.
	/// </summary>
	public readonly DateTime MessageReceivedTime;

	/// <summary>
	///     Foresight ShotID
	/// </summary>
	public readonly int ShotID;

	/// <summary>
	/// Internal, so records are created only inside this assembly, either from IDs alone or from an
	/// SDK struct.
	/// </summary>
	internal ForesightData(
		SimulatorEventId eventId,
		int shotId,
		int lmIndex)
	{
		EventID = eventId;
		ShotID = shotId;
		LMIndex = lmIndex;
		MessageReceivedTime = DateTime.Now;
	}
}

/// <summary>
///     All the data passed for a shot
/// </summary>
public sealed class ShotData : ForesightData
{
	public double AzimuthDegrees;

	public double BackSpinRpm;

	public double ElevationDegrees;

	public double MsSinceContact;

	public double SideSpinRpm;

	public double SpeedMetersPerSecond;

	public double TotalSpinRpm;

	public double XstartMeters;

	public double YstartMeters;

	public double ZstartMeters;

	/// <summary>
	/// Leaves every measurement at 0 for the caller to assign.
	/// </summary>
	internal ShotData(int shotId, int lmIndex)
			: base(SimulatorEventId.ShotReceived, shotId, lmIndex)
	{
	}

	/// <summary>
	/// Unlike the spin and head-measurement constructors, the event kind is cast from the device's
	/// own EventID rather than fixed, so whatever number the device sends becomes EventID.
	/// </summary>
	internal ShotData(Usb.ForesightUsbDeviceSdk.ShotData shotData) 
		: base(
			(SimulatorEventId)shotData.EventID,
			shotData.ShotID,
			shotData.LMIndex
		)
	{
		// Sanitize yields a nullable double; when it yields no value, GetValueOrDefault stores 0,
		// so a missing reading looks the same as a true zero.
		XstartMeters = shotData.XstartMeters.Sanitize().GetValueOrDefault();
		YstartMeters = shotData.YstartMeters.Sanitize().GetValueOrDefault();
		ZstartMeters = shotData.ZstartMeters.Sanitize().GetValueOrDefault();
		AzimuthDegrees = shotData.AzimuthDegrees.Sanitize().GetValueOrDefault();
		ElevationDegrees = shotData.ElevationDegrees.Sanitize().GetValueOrDefault();
		SpeedMetersPerSecond = shotData.SpeedMetersPerSecond.Sanitize().GetValueOrDefault();
		BackSpinRpm = shotData.BackSpinRpm.Sanitize().GetValueOrDefault();
		SideSpinRpm = shotData.SideSpinRpm.Sanitize().GetValueOrDefault();
		TotalSpinRpm = shotData.TotalSpinRpm.Sanitize().GetValueOrDefault();
		// The device field holds seconds and is multiplied by 1000, then stored in a field named
		// for milliseconds.
		MsSinceContact = (shotData.SecondsSinceContact * 1000d).Sanitize().GetValueOrDefault();
	}

	/// <summary>
	/// Lists the nine launch values; MsSinceContact and the inherited IDs are left out.
	/// </summary>
	public override string ToString()
	{
		return
										$"Shot Event: XStart={XstartMeters}, YStart={YstartMeters}, ZStart={ZstartMeters}, Azimuth={AzimuthDegrees}, Elevation={ElevationDegrees}, SpeedMPS={SpeedMetersPerSecond}, BackSpin={BackSpinRpm}, SideSpin={SideSpinRpm}, TotalSpin={TotalSpinRpm}";
	}
}

/// <summary>
/// Spin-only message; ForesightDataHelper lets it replace the shot's spin values when both carry
/// the same ShotID.
/// </summary>
public sealed class SpinData : ForesightData
{
	public double BackSpinRpm;

	public double SideSpinRpm;

	public double TotalSpinRpm;

	internal SpinData(int shotId, int lmIndex)
			: base(SimulatorEventId.SpinReceived, shotId, lmIndex)
	{
	}

	/// <summary>
	/// EventID is fixed to SpinReceived, whatever the SDK struct holds.
	/// </summary>
	internal SpinData(Usb.ForesightUsbDeviceSdk.SpinData spinData) 
		: base(SimulatorEventId.SpinReceived, spinData.ShotID, spinData.LMIndex)
	{
		BackSpinRpm = spinData.BackSpinRpm.Sanitize().GetValueOrDefault();
		SideSpinRpm = spinData.SideSpinRpm.Sanitize().GetValueOrDefault();
		TotalSpinRpm = spinData.TotalSpinRpm.Sanitize().GetValueOrDefault();
	}

	public override string ToString()
	{
		return
										$"Spin Event: BackSpin={BackSpinRpm}, SideSpin={SideSpinRpm}, TotalSpin={TotalSpinRpm}";
	}
}

/// <summary>
/// Has only the ID constructor; every measurement starts at 0 and ImpactScreen at false until
/// assigned through the public fields.
/// </summary>
public sealed class ScreenImpactData : ForesightData
{
	public double AzimuthDegreesAtScreen;

	public double BackSpinRpm;

	public double ElevationDegreesAtScreen;

	public bool ImpactScreen;

	public double SideSpinRpm;

	public double SpeedMetersPerSecondAtScreen;

	public double TimeFromContactToScreenMs;

	public double TimeToImpactMs;

	public double TotalSpinRpm;

	public double XPosOnScreen;

	public double YPosOnScreen;

	public double ZPosOnScreen;

	internal ScreenImpactData(int shotId, int lmIndex)
			: base(SimulatorEventId.ScreenImpact, shotId, lmIndex)
	{
	}

	public override string ToString()
	{
		return
										$"Screen Impact Event: Impact={ImpactScreen}, XPos={XPosOnScreen}, YPos={YPosOnScreen}, ZPos={ZPosOnScreen}, TimeToImpact={TimeToImpactMs}, Azimuth={AzimuthDegreesAtScreen}, Elevation={ElevationDegreesAtScreen}, Speed={SpeedMetersPerSecondAtScreen}, BackSpin={BackSpinRpm}, SideSpin={SideSpinRpm}, TotalSpin={TotalSpinRpm}";
	}
}

/// <summary>
/// Club-head measurements; ForesightDataHelper reads club speed, both path angles, face angle and
/// effective loft from it.
/// </summary>
public sealed class HeadMeasurementData : ForesightData
{
	public double ClosingRateDegreesPerSecond;

	public double ClubSpeedAtImpactMph;

	public double ClubSpeedMph;

	public double EffectiveLoftDegrees;

	public double FAxisDegrees;

	public double FaceAngleDegrees;

	public double HorizontalImpactMm;

	public double HorizontalPathDegrees;

	public double LieDegrees;

	public double LoftDegrees;

	public double StableBotXMm;

	public double StableBotYMm;

	public double StableHeelXMm;

	public double StableHeelYMm;

	public double StableMidXMm;

	public double StableMidYMm;

	public double StableTopXMm;

	public double StableTopYMm;

	public double VerticalImpactMm;

	public double VerticalPathDegrees;

	internal HeadMeasurementData(int shotId, int lmIndex)
			: base(SimulatorEventId.HmtDataReceived, shotId, lmIndex)
	{
	}

	/// <summary>
	/// The device names ClosingRateDegSec and ClubSpeedAtImpactMPH map to the longer field names in
	/// the last two assignments.
	/// </summary>
	public HeadMeasurementData(Usb.ForesightUsbDeviceSdk.FS_HMT_DATA d) 
		: base(SimulatorEventId.HmtDataReceived, d.ShotID, d.LMIndex)
	{
		EffectiveLoftDegrees = d.EffectiveLoftDegrees.Sanitize().GetValueOrDefault();
		FAxisDegrees = d.FAxisDegrees.Sanitize().GetValueOrDefault();
		FaceAngleDegrees = d.FaceAngleDegrees.Sanitize().GetValueOrDefault();
		HorizontalImpactMm = d.HorizontalImpactMm.Sanitize().GetValueOrDefault();
		HorizontalPathDegrees = d.HorizontalPathDegrees.Sanitize().GetValueOrDefault();
		LieDegrees = d.LieDegrees.Sanitize().GetValueOrDefault();
		LoftDegrees = d.LoftDegrees.Sanitize().GetValueOrDefault();
		ClubSpeedMph = d.ClubSpeedMph.Sanitize().GetValueOrDefault();
		StableBotXMm = d.StableBotXMm.Sanitize().GetValueOrDefault();
		StableBotYMm = d.StableBotYMm.Sanitize().GetValueOrDefault();
		StableHeelXMm = d.StableHeelXMm.Sanitize().GetValueOrDefault();
		StableHeelYMm = d.StableHeelYMm.Sanitize().GetValueOrDefault();
		StableMidXMm = d.StableMidXMm.Sanitize().GetValueOrDefault();
		StableMidYMm = d.StableMidYMm.Sanitize().GetValueOrDefault();
		StableTopXMm = d.StableTopXMm.Sanitize().GetValueOrDefault();
		StableTopYMm = d.StableTopYMm.Sanitize().GetValueOrDefault();
		VerticalImpactMm = d.VerticalImpactMm.Sanitize().GetValueOrDefault();
		VerticalPathDegrees = d.VerticalPathDegrees.Sanitize().GetValueOrDefault();
		ClosingRateDegreesPerSecond = d.ClosingRateDegSec.Sanitize().GetValueOrDefault();
		ClubSpeedAtImpactMph = d.ClubSpeedAtImpactMPH.Sanitize().GetValueOrDefault();
	}

	/// <summary>
	/// Unlike the other ToString overrides it has no event prefix and leaves out the stable points,
	/// closing rate and club speed at impact.
	/// </summary>
	public override string ToString()
	{
		return
										$"ClubSpeed={ClubSpeedMph}, HPath={HorizontalPathDegrees}, VPath={VerticalPathDegrees}, FaceAngle={FaceAngleDegrees}, Lie={LieDegrees}, Loft={LoftDegrees}, HImpact={HorizontalImpactMm}, VImpact={VerticalImpactMm}, FAxis={FAxisDegrees}, ELoft={EffectiveLoftDegrees}";
	}
}
