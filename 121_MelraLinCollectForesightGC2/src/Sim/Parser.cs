namespace MelraLin.Collect.ForesightGC2.Sim;

using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.ForesightGC2.Sdk;
using System.Globalization;

public class Parser
{
    /// <summary>
    /// Value from GC2 for some data when it's not available yet.
    /// </summary>
    public const int NOT_AVAILABLE = 0x00FFFFFF;

    /// <summary>
    /// Parses head measurement data from a message builder and returns a populated HeadMeasurementData object.
    /// </summary>
    /// <param name="RxMsg">The message builder containing the head measurement data values.</param>
    /// <returns>A HeadMeasurementData instance populated with parsed values from the message.</returns>
    public static HeadMeasurementData ParseHeadMeasurementData(MessageBuilder RxMsg)
    {
        // Convert.ToInt32 of a null string gives 0, while non-numeric text throws FormatException
        // out of every parser here.
        var shotId = Convert.ToInt32(RxMsg.GetMessageValue("SHOT_ID"));
        var lmSerial = Convert.ToInt32(RxMsg.GetMessageValue("LM_INDEX"));

        var headMeasurementData = new HeadMeasurementData(shotId, lmSerial)
        {
            ClubSpeedMph = GetDoubleValue(
                                         RxMsg.GetMessageValue("CLUBSPEED_MPH")), // getting from message...
            FaceAngleDegrees = GetDoubleValue(
                                         RxMsg.GetMessageValue("FACE_T_DEG")),
            HorizontalPathDegrees = GetDoubleValue(
                                         RxMsg.GetMessageValue("HPATH_DEG")),
            VerticalPathDegrees = GetDoubleValue(
                                         RxMsg.GetMessageValue("VPATH_DEG")),
        };

        // The presence of LIE_DEG decides whether the whole extended club-head block is read; the
        // other fields are assumed to come with it.
        if (RxMsg.GetMessageValue("LIE_DEG") != null)
        {
            headMeasurementData.LieDegrees = GetDoubleValue(
                                             RxMsg.GetMessageValue("LIE_DEG"));
            headMeasurementData.LoftDegrees = GetDoubleValue(
                                             RxMsg.GetMessageValue("LOFT_DEG"));
            headMeasurementData.HorizontalImpactMm = GetDoubleValue(
                                             RxMsg.GetMessageValue("HIMPACT_MM"));
            headMeasurementData.VerticalImpactMm = GetDoubleValue(
                                             RxMsg.GetMessageValue("VIMPACT_MM"));
            headMeasurementData.FAxisDegrees = GetDoubleValue(
                                             RxMsg.GetMessageValue("FAXIS_DEG"));
            headMeasurementData.EffectiveLoftDegrees = GetDoubleValue(
                                             RxMsg.GetMessageValue("ELOFT_DEG"));
            headMeasurementData.StableTopXMm = GetDoubleValue(
                                             RxMsg.GetMessageValue("STOP_X"));
            headMeasurementData.StableTopYMm = GetDoubleValue(
                                             RxMsg.GetMessageValue("STOP_Y"));
            headMeasurementData.StableMidXMm = GetDoubleValue(
                                             RxMsg.GetMessageValue("SMID_X"));
            headMeasurementData.StableMidYMm = GetDoubleValue(
                                             RxMsg.GetMessageValue("SMID_Y"));
            headMeasurementData.StableBotXMm = GetDoubleValue(
                                             RxMsg.GetMessageValue("SBOT_X"));
            headMeasurementData.StableBotYMm = GetDoubleValue(
                                             RxMsg.GetMessageValue("SBOT_Y"));
            headMeasurementData.StableHeelXMm = GetDoubleValue(
                                             RxMsg.GetMessageValue("SHEEL_X"));
            headMeasurementData.StableHeelYMm = GetDoubleValue(
                                             RxMsg.GetMessageValue("SHEEL_Y"));
        }
        else
        {
            // Without the extended block, the fields get the device's "not available" sentinel
            // (16777215), not 0, so consumers must test against NOT_AVAILABLE.
            headMeasurementData.LieDegrees = NOT_AVAILABLE;
            headMeasurementData.LoftDegrees = NOT_AVAILABLE;
            headMeasurementData.HorizontalImpactMm = NOT_AVAILABLE;
            headMeasurementData.VerticalImpactMm = NOT_AVAILABLE;
            headMeasurementData.FAxisDegrees = NOT_AVAILABLE;
            headMeasurementData.EffectiveLoftDegrees = NOT_AVAILABLE;
            headMeasurementData.StableTopXMm = NOT_AVAILABLE;
            headMeasurementData.StableTopYMm = NOT_AVAILABLE;
            headMeasurementData.StableBotXMm = NOT_AVAILABLE;
            headMeasurementData.StableBotYMm = NOT_AVAILABLE;
            headMeasurementData.StableMidXMm = NOT_AVAILABLE;
            headMeasurementData.StableMidYMm = NOT_AVAILABLE;
            headMeasurementData.StableHeelXMm = NOT_AVAILABLE;
            headMeasurementData.StableHeelYMm = NOT_AVAILABLE;
        }

        return headMeasurementData;
    }

    /// <summary>
    /// Creates a new ScreenImpactData object populated with values from the specified message.
    /// </summary>
    /// <remarks>All values in the returned ScreenImpactData object are parsed from the corresponding fields in
    /// the message. This method does not validate the completeness of the message.</remarks>
    /// <param name="RxMsg">The message containing screen impact data. Must include all required fields for successful parsing.</param>
    /// <returns>A ScreenImpactData instance with properties set based on the contents of the provided message.</returns>
    public static ScreenImpactData ParseImpactMessage(MessageBuilder RxMsg)
    {
        var shotId = Convert.ToInt32(RxMsg.GetMessageValue("SHOT_ID"));
        var lmSerial = Convert.ToInt32(RxMsg.GetMessageValue("LM_INDEX"));

        return new ScreenImpactData(shotId, lmSerial)
        {
            ImpactScreen = RxMsg.GetMessageValue("IMPACT") == "1",
            XPosOnScreen = GetDoubleValue(RxMsg.GetMessageValue("XPOS_SCRN")),
            YPosOnScreen = GetDoubleValue(RxMsg.GetMessageValue("YPOS_SCRN")),
            ZPosOnScreen = GetDoubleValue(RxMsg.GetMessageValue("ZPOS_SCRN")),
            TimeToImpactMs = GetDoubleValue(RxMsg.GetMessageValue("TTIMPACT_MS")),
            TimeFromContactToScreenMs = GetDoubleValue(
                RxMsg.GetMessageValue("TFCONTACTTSCREEN_MS")),
            AzimuthDegreesAtScreen = GetDoubleValue(
                RxMsg.GetMessageValue("AZ_SCRN")),
            ElevationDegreesAtScreen = GetDoubleValue(
                RxMsg.GetMessageValue("ELEV_SCRN")),
            SpeedMetersPerSecondAtScreen = GetDoubleValue(
                RxMsg.GetMessageValue("SPEED_SCRN")),
            BackSpinRpm = GetDoubleValue(RxMsg.GetMessageValue("BACKSPIN_SPIN")),
            SideSpinRpm = GetDoubleValue(RxMsg.GetMessageValue("SIDESPIN_SPIN")),
            TotalSpinRpm = GetDoubleValue(RxMsg.GetMessageValue("TOTALSPIN_SPIN")),
        };
    }

    /// <summary>
    /// Parses a message builder containing shot data and converts it into a ShotData object with parsed physical
    /// quantities.
    /// </summary>
    /// <param name="RxMsg">The message builder containing the shot data fields to parse. Must include all required shot data tokens.</param>
    /// <returns>A ShotData instance populated with values extracted from the message builder.</returns>
    public static ShotData ParseShotMessage(MessageBuilder RxMsg)
    {
        var shotId = Convert.ToInt32(RxMsg.GetMessageValue("SHOT_ID"));
        var lmSerial = Convert.ToInt32(RxMsg.GetMessageValue("LM_INDEX"));

        return new ShotData(shotId, lmSerial)
        {
            XstartMeters = GetDoubleValue(RxMsg.GetMessageValue("X_STARTMETERS")),
            YstartMeters = GetDoubleValue(RxMsg.GetMessageValue("Y_STARTMETERS")),
            ZstartMeters = GetDoubleValue(RxMsg.GetMessageValue("Z_STARTMETERS")),
            AzimuthDegrees = GetDoubleValue(RxMsg.GetMessageValue("AZIMTHDEG")),
            ElevationDegrees = GetDoubleValue(RxMsg.GetMessageValue("ELIVATDEG")),
            SpeedMetersPerSecond = GetDoubleValue(RxMsg.GetMessageValue("SPEED")),
            MsSinceContact = GetDoubleValue(RxMsg.GetMessageValue("MSEC_SINCE_CONTACT")),
            BackSpinRpm = GetDoubleValue(RxMsg.GetMessageValue("BACKSPIN_SPIN")),
            SideSpinRpm = GetDoubleValue(RxMsg.GetMessageValue("SIDESPIN_SPIN")),
            TotalSpinRpm = GetDoubleValue(RxMsg.GetMessageValue("TOTALSPIN_SPIN")),
        };
    }

    /// <summary>
    /// Creates a new SpinData object using values parsed from the specified message builder.
    /// </summary>
    /// <remarks>The returned SpinData object includes shot ID, launch monitor serial number, and spin
    /// measurements for back, side, and total spin. All spin values are parsed as double-precision floating-point
    /// numbers from the message data.</remarks>
    /// <param name="RxMsg">The message containing spin data fields, including shot ID, launch monitor index, and spin values for back, side,
    /// and total spin.</param>
    /// <returns>A SpinData instance initialized with values extracted from the message.</returns>
    public static SpinData ParseSpinData(MessageBuilder RxMsg)
    {
        var shotId = Convert.ToInt32(RxMsg.GetMessageValue("SHOT_ID"));
        var lmSerial = Convert.ToInt32(RxMsg.GetMessageValue("LM_INDEX"));

        var dat = new SpinData(shotId, lmSerial)
        {
            BackSpinRpm = GetDoubleValue(RxMsg.GetMessageValue("BACKSPIN_SPIN")),
            SideSpinRpm = GetDoubleValue(RxMsg.GetMessageValue("SIDESPIN_SPIN")),
            TotalSpinRpm = GetDoubleValue(RxMsg.GetMessageValue("TOTALSPIN_SPIN")),
        };

        return dat;
    }

    /// <summary>
    /// Converts the specified string value to a double, sanitizes it using the launch monitor data sanitizer, and
    /// returns the resulting value or 0 if the sanitizer rejects it.
    /// </summary>
    /// <remarks>The conversion uses the 'en-us' culture to ensure consistent parsing of numeric
    /// values.</remarks>
    /// <param name="value">The string representation of the numeric value to convert.</param>
    /// <returns>The sanitized double value corresponding to the input string, or 0 if no sanitized value is available.</returns>
    private static double GetDoubleValue(string value)
    {
        return LaunchMonitorDataSanitizer.Sanitize(
            Convert.ToDouble(value, new CultureInfo("en-us"))).GetValueOrDefault();
    }
}
