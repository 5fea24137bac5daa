/*
 * Carries Foresight launch-monitor events as plain objects. A base class stamps each event with
 * its event kind, shot number, monitor index and the local time the object was built. Four
 * subclasses add the measurements for a shot, a spin reading, a screen impact and a club-head
 * reading. Each subclass has an internal constructor taking only the ids, which fixes the event
 * kind and leaves every measurement at zero for the caller to fill in through the public fields.
 * ShotData, SpinData and HeadMeasurementData also have a constructor that copies an SDK structure
 * field by field, and each subclass's ToString gives a one-line text summary.
 */
using MelraLin.Collect.LaunchMonitor.Foresight.Usb;
using System;

namespace MelraLin.Collect.LaunchMonitor.Foresight
{
    /// <summary>
    /// Base for every event. Its identity fields are readonly, so they are fixed once a subclass
    /// constructor passes them to the base.
    /// </summary>
    public class ForesightData
    {
        public readonly SimulatorEventId EventID;        
        public readonly int LMIndex;
        public readonly DateTime MessageReceivedTime;
        public readonly int ShotID;

        internal ForesightData(SimulatorEventId eventId, int shotId, int lmIndex)
        {
            EventID = eventId;            
            ShotID = shotId;
            LMIndex = lmIndex;

            // Taken from the local clock, so it records when this object was built, not a time
            // reported by the device. Objects built from ids alike and copied from the SDK both
            // get their construction time.
            MessageReceivedTime = DateTime.Now;
        }
    }

    
    public class ShotData : ForesightData
    {
        public double AzimuthDegrees;
        public double BackSpinRpm;
        public double ElevationDegrees;
        /// <summary>
        /// The SDK's SecondsSinceContact multiplied by 1000; for example, 2.5 becomes 2500.
        /// </summary>
        public double MsSinceContact;
        public double SideSpinRpm;
        public double SpeedMetersPerSecond;
        public double TotalSpinRpm;
        public double XstartMeters;
        public double YstartMeters;
        public double ZstartMeters;

        internal ShotData(int shotId, int lmIndex)
            : base(SimulatorEventId.ShotReceived, shotId, lmIndex) { }

        /// <summary>
        /// Unlike the other SDK constructors, this one takes the event kind from the SDK's own
        /// EventID cast to SimulatorEventId, so it need not be ShotReceived. An integer with no
        /// named member still casts without error.
        /// </summary>
        internal ShotData(Usb.ForesightUsbDeviceSdk.ShotData shotData)
            : base((SimulatorEventId)shotData.EventID, shotData.ShotID, shotData.LMIndex)
        {
            XstartMeters = shotData.XstartMeters;
            YstartMeters = shotData.YstartMeters;
            ZstartMeters = shotData.ZstartMeters;
            AzimuthDegrees = shotData.AzimuthDegrees;
            ElevationDegrees = shotData.ElevationDegrees;
            SpeedMetersPerSecond = shotData.SpeedMetersPerSecond;
            BackSpinRpm = shotData.BackSpinRpm;
            SideSpinRpm = shotData.SideSpinRpm;
            TotalSpinRpm = shotData.TotalSpinRpm;
            MsSinceContact = shotData.SecondsSinceContact*1000.0;
            
        }

        /// <summary>
        /// Lists position, angles, speed and spin only; MsSinceContact and the ids are not printed.
        /// </summary>
        public override string ToString()
        {            
            return string.Format(
            "Shot Event: XStart={0}, YStart={1}, ZStart={2}, Azimuth={3}, Elevation={4}, SpeedMPS={5}, BackSpin={6}, SideSpin={7}, TotalSpin={8}",
            XstartMeters, YstartMeters, ZstartMeters, AzimuthDegrees, ElevationDegrees,
            SpeedMetersPerSecond, BackSpinRpm, SideSpinRpm, TotalSpinRpm
            );
        }
    }

    
    public class SpinData : ForesightData
    {
        public double BackSpinRpm;
        public double SideSpinRpm;
        public double TotalSpinRpm;

        internal SpinData(int shotId, int lmIndex)
            : base(SimulatorEventId.SpinReceived, shotId, lmIndex) { }

        /// <summary>
        /// The event kind is fixed to SpinReceived rather than read from the SDK structure.
        /// </summary>
        internal SpinData(ForesightUsbDeviceSdk.SpinData spinData)
            : base(SimulatorEventId.SpinReceived, spinData.ShotID, spinData.LMIndex)
        {
            BackSpinRpm = spinData.BackSpinRpm;
            SideSpinRpm = spinData.SideSpinRpm;
            TotalSpinRpm = spinData.TotalSpinRpm;
        }

        public override string ToString()
        {
            return string.Format("Spin Event: BackSpin={0}, SideSpin={1}, TotalSpin={2}",
            BackSpinRpm, SideSpinRpm, TotalSpinRpm);
        }
    }

    
    public class ScreenImpactData : ForesightData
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

        /// <summary>
        /// This ids-only constructor is the only way to build a ScreenImpactData, so the caller
        /// must set every screen field afterwards, including ImpactScreen, which starts as false.
        /// </summary>
        internal ScreenImpactData(int shotId, int lmIndex)
            : base(SimulatorEventId.ScreenImpact, shotId, lmIndex) { }

        /// <summary>
        /// ImpactScreen is written as True or False through bool.ToString.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
            "Screen Impact Event: Impact={0}, XPos={1}, YPos={2}, ZPos={3}, TimeToImpact={4}, Azimuth={5}, Elevation={6}, Speed={7}, BackSpin={8}, SideSpin={9}, TotalSpin={10}",
            ImpactScreen.ToString(), XPosOnScreen, YPosOnScreen, ZPosOnScreen, TimeToImpactMs,
            AzimuthDegreesAtScreen, ElevationDegreesAtScreen, SpeedMetersPerSecondAtScreen,
            BackSpinRpm, SideSpinRpm, TotalSpinRpm
            );
        }
    }

    public class HeadMeasurementData : ForesightData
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
            : base(SimulatorEventId.HmtDataReceived, shotId, lmIndex) { }

        /// <summary>
        /// Unlike the other constructors in this class, this one is public. It copies every
        /// measurement from the SDK structure, mapping ClosingRateDegSec and ClubSpeedAtImpactMPH
        /// onto the longer field names.
        /// </summary>
        public HeadMeasurementData(ForesightUsbDeviceSdk.FS_HMT_DATA hmtData) :
            base(SimulatorEventId.HmtDataReceived, hmtData.ShotID, hmtData.LMIndex)
        {
            EffectiveLoftDegrees = hmtData.EffectiveLoftDegrees;
            FAxisDegrees = hmtData.FAxisDegrees;
            FaceAngleDegrees = hmtData.FaceAngleDegrees;
            HorizontalImpactMm = hmtData.HorizontalImpactMm;
            HorizontalPathDegrees = hmtData.HorizontalPathDegrees;
            LieDegrees = hmtData.LieDegrees;
            LoftDegrees = hmtData.LoftDegrees;
            ClubSpeedMph = hmtData.ClubSpeedMph;
            StableBotXMm = hmtData.StableBotXMm;
            StableBotYMm = hmtData.StableBotYMm;
            StableHeelXMm = hmtData.StableHeelXMm;
            StableHeelYMm = hmtData.StableHeelYMm;
            StableMidXMm = hmtData.StableMidXMm;
            StableMidYMm = hmtData.StableMidYMm;
            StableTopXMm = hmtData.StableTopXMm;
            StableTopYMm = hmtData.StableTopYMm;
            VerticalImpactMm = hmtData.VerticalImpactMm;
            VerticalPathDegrees = hmtData.VerticalPathDegrees;
            ClosingRateDegreesPerSecond = hmtData.ClosingRateDegSec;
            ClubSpeedAtImpactMph = hmtData.ClubSpeedAtImpactMPH;
        }

        /// <summary>
        /// The summary covers club speed, paths, face angle, lie, loft, impact offsets, F-axis and
        /// effective loft. The Stable* points, closing rate and speed at impact are not printed.
        /// </summary>
        public override string ToString()
        {            
            return
                string.Format(
                "ClubSpeed={0}, HPath={1}, VPath={2}, FaceAngle={3}, Lie={4}, Loft={5}, HImpact={6}, VImpact={7}, FAxis={8}, ELoft={9}",
                ClubSpeedMph, HorizontalPathDegrees, VerticalPathDegrees, FaceAngleDegrees, LieDegrees, LoftDegrees,
                HorizontalImpactMm, VerticalImpactMm, FAxisDegrees, EffectiveLoftDegrees);
        }
    }
}
