namespace MelraLin.Collect.ForesightGC2.Sdk
{
	/// <summary>
	/// Summary description for MessageDefs.
	/// </summary>
	public class MessageDefs
	{
		/// <summary>
		/// Name of the pair that carries the message id; it is the first line of every built
		/// message.
		/// </summary>
		public const string SMI_MSG_ID_TAG = "MSGID";

		/// <summary>
		/// Ids in the 100s are sent by the application; ids in the 200s are received from the
		/// manager.
		/// </summary>
		public const string SMI_SHOT_DATA_ID = "100"; // Outgoing,  Send Sim shot to Manager
		public const string SMI_SHOT_SPIN_DATA_ID = "101"; // Outgoing,  Send Sim shot Spin to Manager
		public const string SMI_LM_EVENT_ID = "102"; // Outgoing,  Send LM Event data to Manager
		public const string SMI_IS_ALIVE = "103"; // Outgoing, call to ensure manager is running
		public const string SMI_CLIENT_DISCONNECT = "104"; // Outgoing,  Disconnect from manager (simulator quit)
		public const string SMI_SET_SITECONFIG_PARAMS = "105"; // Outgoing, call to send GC2 Site Parameters to Manager
		public const string SMI_GET_SITECONFIG_PARAMS = "106"; // Outgoing, call to request GC2 Site Parameter values from Manager
		/// <summary>
		/// Outgoing, like the other ids in this range.
		/// </summary>
		public const string SMI_HMT_DATA_ID = "107"; 

		public const string SMI_AM_ALIVE = "200"; // Incoming,  Acknowledge Am alive
		public const string SMI_SITECONFIG_PARAMS = "201"; // Incoming, GC2 Site Parameters sent to client
		public const string SMI_SHOT_DATA_MSG = "203"; // Incoming, SIM shot data sent to client
		public const string SMI_SHOT_IMPACT_DATA_MSG = "204"; // Incoming, SIM shot+impact data sent to client
		/// <summary>
		/// Incoming, like the other ids in this range.
		/// </summary>
		public const string SMI_SHOT_SPIN_MSG = "205";
		public const string SMI_HMT_DATA_MSG = "206";

		// Field definitions for data
		// Response code for SMI_SHOT_SPIN_MSG
		public const string SMF_SHOT_ID = "SHOT_ID";
		public const string SMF_LM_INDEX = "LM_INDEX";

		// Field definitions for sim shot data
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

		// Additional fields if impact data available
		public const string SMF_IMPACT_SCREEN = "IMPACT";
		public const string SMF_XPOS_ON_SCREEN = "XPOS_SCRN";
		public const string SMF_YPOS_ON_SCREEN = "YPOS_SCRN";
		public const string SMF_ZPOS_ON_SCREEN = "ZPOS_SCRN";
		public const string SMF_TIME_TO_IMPACTMS = "TTIMPACT_MS";
		public const string SMF_TIME_FROM_CONTACT_TO_SCREENMS = "TFCONTACTTSCREEN_MS";
		public const string SMF_AZIMUTH_AT_SCREEN = "AZ_SCRN";
		public const string SMF_ELEV_AT_SCREEN = "ELEV_SCRN";
		public const string SMF_SPEED_AT_SCREEN = "SPEED_SCRN";
		public const string SMF_IMPACT_BACKSPIN_RPM = "IMPACT_BACKSPIN";
		public const string SMF_IMPACT_SIDESPIN_RPM = "IMPACT_SIDESPIN";
		public const string SMF_IMPACT_TOTALSPIN_RPM = "IMPACT_TOTALSPIN";

		// Additional fields for SMI_SHOT_SPIN_MSG
		public const string SMF_IMPACT_SHOT_ID = "IMPACT_SHOTID";
		public const string SMF_IMPACT_LMINDEX = "IMPACT_LM_INDEX";

		// Field for LM Event
		public const string SMF_LM_CONNECTED = "LM_CONNECTED";
		public const string SMF_LM_ID = "LM_ID";
		public const string SMF_LM_VERS = "LM_VERSION";
		public const string SMF_LM_SERIALNUM = "LM_SERIALNUM";


		// Field definitions for HMT data
		public const string SMF_HMT = "HMT";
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

		// Field definitions for configuration data
		public const string SMF_SCREENHEIGHT_METERS = "SCRHEIGHT";
		public const string SMF_SCREENWIDTH_METERS = "SCRWIDTH";
		public const string SMF_RT_TEE_XPOS_METERS = "RT_TXPOS";
		public const string SMF_RT_TEE_YPOS_METERS = "RT_TYPOS";
		public const string SMF_RT_TEE_ZPOS_METERS = "RT_TZPOS";
		public const string SMF_LT_TEE_XPOS_METERS = "LT_TXPOS";
		public const string SMF_LT_TEE_YPOS_METERS = "LT_TYPOS";
		public const string SMF_LT_TEE_ZPOS_METERS = "LT_TZPOS";
		public const string SMF_EYE_HEIGHT_METERS = "EYEHEIGHT";
		public const string SMF_CONFIG_STATUS_CODE = "CFG_STATCODE";
		public const string SMF_CONFIG_STATUS_MSG = "CFG_STATMSG";

		// Fields for "is alive" messages
		public const string SMF_ISALIVE_DUMMY = "DUMMY_DATA";

		// Maximum Size of the message pair data buffer that is passed to/from the SDK API
		public static int MAX_MSG_BUFFER = 1024;
	}
}
