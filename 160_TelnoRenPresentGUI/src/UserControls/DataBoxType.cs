/*
 * Lists the kinds of data box, each with an explicit number and a StringValue display label; Empty
 * is labelled Blank.
 */
using TelnoRen.Common.Interfaces;

namespace TelnoRen.Present.GUI.UserControls
{
	public enum DataBoxType
	{
		[StringValue("Blank")]
		Empty = 0,
		[StringValue("Weight Shift and Stance")]
		COG = 1,
		[StringValue("Tempo and Rhythm")]
		SwingDynamics = 2,
		[StringValue("Launch Monitor")]
		Launchmonitor = 3,
		[StringValue("Rotational Force Direction")]
		Acceleration = 4,
		/// <summary>
		/// Spinkick and RawTactilus both carry the label Ignore, so the label alone cannot tell
		/// them apart.
		/// </summary>
		[StringValue("Ignore")]
		Spinkick = 5,
		[StringValue("Comments")]
		Comments = 6,
		[StringValue("Rotational Force")]
		RotationalForce = 7,
		[StringValue("Raw force plate")]
		RawForceplate = 8,
		[StringValue("Ignore")]
		RawTactilus = 9,
	}
}
