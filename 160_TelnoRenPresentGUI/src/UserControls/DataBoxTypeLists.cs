/*
 * Fixed lists of DataBoxType choices, one per combination of mode suffixes. Each list starts with
 * Empty. The lists are public mutable static fields, so a change made by any caller is seen by all
 * readers.
 */
using System.Collections.Generic;

namespace TelnoRen.Present.GUI.UserControls
{
    public static class DataBoxTypeLists
    {
        /// <summary>
        /// The Play set without extra suffixes holds Empty, SwingDynamics and Comments.
        /// </summary>
        public static List<DataBoxType> DataBoxesPlay = new List<DataBoxType> {
            DataBoxType.Empty,
            DataBoxType.SwingDynamics,
            DataBoxType.Comments
        };

		/// <summary>
		/// Same as DataBoxesPlay, with Launchmonitor inserted before Comments.
		/// </summary>
		public static List<DataBoxType> DataBoxesPlayLM = new List<DataBoxType> {
			DataBoxType.Empty,
			DataBoxType.SwingDynamics,
			DataBoxType.Launchmonitor,		
			DataBoxType.Comments
		};

        public static List<DataBoxType> DataBoxesPlayFP = new List<DataBoxType> {
			DataBoxType.Empty,
			DataBoxType.COG,
			DataBoxType.SwingDynamics,
			DataBoxType.Acceleration,
			DataBoxType.RotationalForce,
			DataBoxType.Comments,
			DataBoxType.RawForceplate,
			DataBoxType.RawTactilus
		};

		/// <summary>
		/// Same as DataBoxesPlayFP, with Launchmonitor inserted after SwingDynamics.
		/// </summary>
		public static List<DataBoxType> DataBoxesPlayFPLM = new List<DataBoxType> {
			DataBoxType.Empty,
			DataBoxType.COG,
			DataBoxType.SwingDynamics,
			DataBoxType.Launchmonitor,
			DataBoxType.Acceleration,
			DataBoxType.RotationalForce,
			DataBoxType.Comments,
			DataBoxType.RawForceplate,
			DataBoxType.RawTactilus
		};

		/// <summary>
		/// Holds only Empty.
		/// </summary>
		public static List<DataBoxType> DataBoxesArm = new List<DataBoxType> {
            DataBoxType.Empty
        };

        /// <summary>
        /// Adds COG and RawForceplate after Empty.
        /// </summary>
        public static List<DataBoxType> DataBoxesArmFP = new List<DataBoxType> {
            DataBoxType.Empty,
            DataBoxType.COG,
            DataBoxType.RawForceplate
        };
    }
}
