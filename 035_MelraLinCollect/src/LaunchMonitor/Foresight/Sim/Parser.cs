/*
 * Turns received SMI messages into typed result objects. Each public method reads the shot id and
 * launch-monitor index as integers. It then pulls named values from the MessageBuilder's pair list
 * and converts them through GetDoubleValue into the properties of a new HeadMeasurementData,
 * ScreenImpactData, ShotData or SpinData. The methods are static and share no state, so they can
 * run in any order on any received message. A missing key does not fail: the lookup returns null,
 * which the Convert calls turn into 0, while text that is not a number throws FormatException.
 */
using MelraLin.Collect.LaunchMonitor.Foresight.Sdk;
using System;
using System.Globalization;

namespace MelraLin.Collect.LaunchMonitor.Foresight.Sim
{
    public class Parser
    {
        /// <summary>
        /// Sentinel written into the detailed head-measurement fields when the message has no lie
        /// angle, so that an unsent block can be told apart from the 0 that a single missing key
        /// produces.
        /// </summary>
        public const int NOT_AVAILABLE = 16777215;

        /// <summary>
        /// Club speed, face angle and both path angles are always filled; whether the fourteen
        /// detailed fields are parsed depends on the lie key below.
        /// </summary>
        public static HeadMeasurementData ParseHeadMeasurementData(MessageBuilder RxMsg)
        {
            // Convert.ToInt32 gives 0 for an absent key, so a message without SHOT_ID builds a
            // result with shot id 0.
            var shotId = Convert.ToInt32(RxMsg.GetMessageValue(MessageDefs.SMF_SHOT_ID));
            var lmIdx = Convert.ToInt32(RxMsg.GetMessageValue(MessageDefs.SMF_LM_INDEX));

            var msg = new HeadMeasurementData(shotId, lmIdx)
            {
                ClubSpeedMph = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_CLUBSPEED_MPH)),
                FaceAngleDegrees = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_FACE_DEG)),
                HorizontalPathDegrees = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_HPATH_DEG)),
                VerticalPathDegrees = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_VPATH_DEG)),
            };

            // Only the lie value decides the branch: if LIE_DEG is present but LOFT_DEG is not,
            // loft becomes 0 rather than NOT_AVAILABLE.
            if (RxMsg.GetMessageValue(MessageDefs.SMF_LIE_DEG) != null)
            {
                msg.LieDegrees = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_LIE_DEG));
                msg.LoftDegrees = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_LOFT_DEG));
                msg.HorizontalImpactMm = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_HIMPACT_MM));
                msg.VerticalImpactMm = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_VIMPACT_MM));
                msg.FAxisDegrees = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_F_AXIS_DEG));
                msg.EffectiveLoftDegrees = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_EFFECTIVE_LOFT_DEG));
                msg.StableTopXMm = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_TOPTOE_X));
                msg.StableTopYMm = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_TOPTOE_Y));
                msg.StableMidXMm = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_MIDTOE_X));
                msg.StableMidYMm = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_MIDTOE_Y));
                msg.StableBotXMm = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_BOTTOE_X));
                msg.StableBotYMm = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_BOTTOE_Y));
                msg.StableHeelXMm = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_HEEL_X));
                msg.StableHeelYMm = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_HEEL_Y));
            }
            else
            {
                // With LIE_DEG absent, all fourteen detailed fields get the sentinel, whether or
                // not their own keys were sent.
                msg.LieDegrees = NOT_AVAILABLE;
                msg.LoftDegrees = NOT_AVAILABLE;
                msg.HorizontalImpactMm = NOT_AVAILABLE;
                msg.VerticalImpactMm = NOT_AVAILABLE;
                msg.FAxisDegrees = NOT_AVAILABLE;
                msg.EffectiveLoftDegrees = NOT_AVAILABLE;
                msg.StableTopXMm = NOT_AVAILABLE;
                msg.StableTopYMm = NOT_AVAILABLE;
                msg.StableBotXMm = NOT_AVAILABLE;
                msg.StableBotYMm = NOT_AVAILABLE;
                msg.StableMidXMm = NOT_AVAILABLE;
                msg.StableMidYMm = NOT_AVAILABLE;
                msg.StableHeelXMm = NOT_AVAILABLE;
                msg.StableHeelYMm = NOT_AVAILABLE;
            }
            return msg;
        }

        /// <summary>
        /// Reads the shot id and index from SHOT_ID and LM_INDEX, and the spin values from the same
        /// spin keys that the shot message uses.
        /// </summary>
        public static ScreenImpactData ParseImpactMessage(MessageBuilder RxMsg)
        {
            var shotId = Convert.ToInt32(RxMsg.GetMessageValue(MessageDefs.SMF_SHOT_ID));
            var lmIdx = Convert.ToInt32(RxMsg.GetMessageValue(MessageDefs.SMF_LM_INDEX));

            // ImpactScreen is true only for the exact text "1"; "0", "true" or a missing key all
            // give false.
            var msg = new ScreenImpactData(shotId, lmIdx)
            {
                ImpactScreen = (RxMsg.GetMessageValue(MessageDefs.SMF_IMPACT_SCREEN) == "1"),
                XPosOnScreen = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_XPOS_ON_SCREEN)),
                YPosOnScreen = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_YPOS_ON_SCREEN)),
                ZPosOnScreen = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_ZPOS_ON_SCREEN)),
                TimeToImpactMs = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_TIME_TO_IMPACTMS)),
                TimeFromContactToScreenMs = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_TIME_FROM_CONTACT_TO_SCREENMS)),
                AzimuthDegreesAtScreen = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_AZIMUTH_AT_SCREEN)),
                ElevationDegreesAtScreen = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_ELEV_AT_SCREEN)),
                SpeedMetersPerSecondAtScreen = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_SPEED_AT_SCREEN)),
                BackSpinRpm = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_BACK_SPIN_RPM)),
                SideSpinRpm = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_SIDE_SPIN_RPM)),
                TotalSpinRpm = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_TOTAL_SPIN_RPM)),
            };
            return msg;
        }

        /// <summary>
        /// Maps the ten flight values of a shot message, and any absent key becomes 0.
        /// </summary>
        public static ShotData ParseShotMessage(MessageBuilder RxMsg)
        {
            var shotId = Convert.ToInt32(RxMsg.GetMessageValue(MessageDefs.SMF_SHOT_ID));
            var lmIdx = Convert.ToInt32(RxMsg.GetMessageValue(MessageDefs.SMF_LM_INDEX));

            var msg = new ShotData(shotId, lmIdx)
            {
                XstartMeters = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_XSTART_METERS)),
                YstartMeters = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_YSTART_METERS)),
                ZstartMeters = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_ZSTART_METERS)),
                AzimuthDegrees = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_AZIMUTH_DEG)),
                ElevationDegrees = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_ELEVATION_DEG)),
                SpeedMetersPerSecond = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_SPEED_METERS_SEC)),
                MsSinceContact = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_MSEC_SINCE_CONTACT)),
                BackSpinRpm = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_BACK_SPIN_RPM)),
                SideSpinRpm = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_SIDE_SPIN_RPM)),
                TotalSpinRpm = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_TOTAL_SPIN_RPM)),
            };
            return msg;
        }

        /// <summary>
        /// Apart from the shot id and index, reads only back, side and total spin.
        /// </summary>
        public static SpinData ParseSpinData(MessageBuilder RxMsg)
        {
            var shotId = Convert.ToInt32(RxMsg.GetMessageValue(MessageDefs.SMF_SHOT_ID));
            var lmIdx = Convert.ToInt32(RxMsg.GetMessageValue(MessageDefs.SMF_LM_INDEX));

            var msg = new SpinData(shotId, lmIdx)
            {
                BackSpinRpm = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_BACK_SPIN_RPM)),
                SideSpinRpm = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_SIDE_SPIN_RPM)),
                TotalSpinRpm = GetDoubleValue(RxMsg.GetMessageValue(MessageDefs.SMF_TOTAL_SPIN_RPM)),
            };
            return msg;
        }

        /// <summary>
        /// Parses with the en-US culture so '.' is always the decimal point: "12.75" gives 12.75
        /// even on a machine whose culture writes decimals with a comma. A null value gives 0.
        /// </summary>
        private static double GetDoubleValue(string value)
        {
            return Convert.ToDouble(value, new CultureInfo("en-us"));
        }
    }
}
