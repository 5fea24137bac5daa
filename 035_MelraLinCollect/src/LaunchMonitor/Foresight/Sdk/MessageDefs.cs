namespace MelraLin.Collect.LaunchMonitor.Foresight.Sdk
{
    /// <summary>
    /// These are the wire tag names and message-id strings. The text values must match the other
    /// end exactly, so renaming the constants is safe but changing the strings is not.
    /// </summary>
    public class MessageDefs
    {
        // Message ID parameter name
        public const string SMI_MSG_ID_TAG = "MSGID";

        // Message id's sent by an external module to the SMI Dll
        public const string SMI_SHOT_DATA_ID = "100";
        public const string SMI_SHOT_SPIN_DATA_ID = "101";
        public const string SMI_LM_EVENT_ID = "102";
        public const string SMI_IS_ALIVE = "103";
        public const string SMI_CLIENT_DISCONNECT = "104";
        public const string SMI_SET_SITECONFIG_PARAMS = "105";
        public const string SMI_GET_SITECONFIG_PARAMS = "106";
        public const string SMI_HMT_DATA_ID = "107";

        // Message ID's sent to an external module by the SMI Dll
        public const string SMI_AM_ALIVE = "200";
        public const string SMI_SITECONFIG_PARAMS = "201";
        public const string SMI_SHOT_DATA_MSG = "203";
        public const string SMI_SHOT_IMPACT_DATA_MSG = "204";
        public const string SMI_SHOT_SPIN_MSG = "205";
        public const string SMI_HMT_DATA_MSG = "206";



        // Shot data send id data message from SMI Dll, index in LM_INDEX
        public const string SMF_SHOT_ID = "SHOT_ID";
        /// <summary>
        /// Parser reads SHOT_ID and LM_INDEX for head measurement and spin messages as well.
        /// </summary>
        public const string SMF_LM_INDEX = "LM_INDEX"; // Valid for shot and impact messages returned from SMI Dll
        public const string SMF_SIMULATOR_SHOT = "SIMSHOT";
        public const string SMF_XSTART_METERS = "X_STARTMETERS";
        public const string SMF_YSTART_METERS = "Y_STARTMETERS";
        public const string SMF_ZSTART_METERS = "Z_STARTMETERS";
        public const string SMF_AZIMUTH_DEG = "AZIMTHDEG";
        public const string SMF_ELEVATION_DEG = "ELIVATDEG";
        public const string SMF_SPEED_METERS_SEC = "SPEED";
        public const string SMF_BACK_SPIN_RPM = "BACKSPIN_SPIN";
        public const string SMF_SIDE_SPIN_RPM = "SIDESPIN_SPIN";
        public const string SMF_TOTAL_SPIN_RPM = "TOTALSPIN_SPIN";
        public const string SMF_MSEC_SINCE_CONTACT = "MSEC_SINCE_CONTACT";

        // Impact screen send back impact data message from SMI Dll
        public const string SMF_IMPACT_SCREEN = "IMPACT";
        public const string SMF_XPOS_ON_SCREEN = "XPOS_SCRN";
        public const string SMF_YPOS_ON_SCREEN = "YPOS_SCRN";
        public const string SMF_ZPOS_ON_SCREEN = "ZPOS_SCRN";
        public const string SMF_TIME_TO_IMPACTMS = "TTIMPACT_MS";
        public const string SMF_TIME_FROM_CONTACT_TO_SCREENMS = "TFCONTACTTSCREEN_MS";
        public const string SMF_AZIMUTH_AT_SCREEN = "AZ_SCRN";
        public const string SMF_ELEV_AT_SCREEN = "ELEV_SCRN";
        public const string SMF_SPEED_AT_SCREEN = "SPEED_SCRN";
        /// <summary>
        /// Parser does not read the IMPACT_ tags. Impact spin values come from the shot spin tags.
        /// </summary>
        public const string SMF_IMPACT_BACKSPIN_RPM = "IMPACT_BACKSPIN";
        public const string SMF_IMPACT_SIDESPIN_RPM = "IMPACT_SIDESPIN";
        public const string SMF_IMPACT_TOTALSPIN_RPM = "IMPACT_TOTALSPIN";
        public const string SMF_IMPACT_SHOT_ID = "IMPACT_SHOTID";
        public const string SMF_IMPACT_LMINDEX = "IMPACT_LM_INDEX";



        // Message param's that are returned when Is SIM ALIVE message call made
        // Device
        public const string SMF_LM_CONNECTED = "LM_CONNECTED";
        public const string SMF_LM_ID = "LM_ID";
        public const string SMF_LM_VERS = "LM_VERSION";
        public const string SMF_LM_SERIALNUM = "LM_SERIALNUM";

        // Head Measurment Data return message
        public const string SMF_HMT = "HMT";
        /// <summary>
        /// CLUBSPEED_MPH through FACE_T_DEG are always read. LIE_DEG and the tags after it are only
        /// read when LIE_DEG is present.
        /// </summary>
        public const string SMF_CLUBSPEED_MPH = "CLUBSPEED_MPH";
        public const string SMF_VPATH_DEG = "VPATH_DEG";
        public const string SMF_HPATH_DEG = "HPATH_DEG";
        public const string SMF_FACE_DEG = "FACE_T_DEG";
        public const string SMF_LIE_DEG = "LIE_DEG";
        public const string SMF_LOFT_DEG = "LOFT_DEG";
        public const string SMF_HIMPACT_MM = "HIMPACT_MM";
        public const string SMF_VIMPACT_MM = "VIMPACT_MM";
        public const string SMF_F_AXIS_DEG = "FAXIS_DEG";
        public const string SMF_EFFECTIVE_LOFT_DEG = "ELOFT_DEG";
        public const string SMF_TOPTOE_X = "STOP_X";
        public const string SMF_TOPTOE_Y = "STOP_Y";
        public const string SMF_MIDTOE_X = "SMID_X";
        public const string SMF_MIDTOE_Y = "SMID_Y";
        public const string SMF_BOTTOE_X = "SBOT_X";
        public const string SMF_BOTTOE_Y = "SBOT_Y";
        public const string SMF_HEEL_X = "SHEEL_X";
        public const string SMF_HEEL_Y = "SHEEL_Y";

        //
        // SMI site config params,  set up the SMI Environment by messaging the
        // SmiSim.Dll with these params
        //

        // Physical Dimensions of the projected image, required to determine ball flight path.
        public const string SMF_SCREENHEIGHT_METERS = "SCRHEIGHT";
        public const string SMF_SCREENWIDTH_METERS = "SCRWIDTH";

        // Hitting positions in 3D space.
        public const string SMF_RT_TEE_XPOS_METERS = "RT_TXPOS";
        public const string SMF_RT_TEE_YPOS_METERS = "RT_TYPOS";
        public const string SMF_RT_TEE_ZPOS_METERS = "RT_TZPOS";
        public const string SMF_LT_TEE_XPOS_METERS = "LT_TXPOS";
        public const string SMF_LT_TEE_YPOS_METERS = "LT_TYPOS";
        public const string SMF_LT_TEE_ZPOS_METERS = "LT_TZPOS";
        public const string SMF_EYE_HEIGHT_METERS = "EYEHEIGHT";

        // returned error codes
        public const string SMF_CONFIG_STATUS_CODE = "CFG_STATCODE";
        public const string SMF_CONFIG_STATUS_MSG = "CFG_STATMSG";

        // Dummy data send with is SIM_ALIVE query
        public const string SMF_ISALIVE_DUMMY = "DUMMY_DATA";

        // Maximum SMI message buffer size
        public static int MAX_MSG_BUFFER = 1024;
    }
}
