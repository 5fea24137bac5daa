/*
 * Defines the key space for analysis output: every statistic reports one of these members as its
 * Type, and analysis results are stored in a read-only dictionary keyed by them, so one result set
 * holds at most one statistic per member. Each member carries an AnalysisResultType attribute
 * whose first argument is the display label, optionally followed by one or two boolean arguments.
 * Members take implicit sequential integer values starting from Unknown = 0. The exceptions are a
 * second block pinned to follow ReachDistance3 and an alias that reuses the value of FlightTime.
 */
namespace TelnoRen.Model.Interfaces.Analysis.Data
{
	/// <summary>
	/// Member order fixes the numbers. Inserting a member anywhere before the end renumbers every
	/// member after it, including the pinned block, so any code or data holding these as integers
	/// would then map to a different member.
	/// </summary>
	public enum AnalysisResultTypeEnum
	{
		/// <summary>
		/// In the case to type is not found in this enum, please use this value
		/// </summary>
		[AnalysisResultType("Unknown", false)]
		Unknown = 0,
		/// <summary>
		/// Numbering example: Unknown is 0, CopAggregated 1, CopBack 2 and CopFront 3, and the
		/// count goes on one per member down to ReachDistance3 at 182.
		/// </summary>
		[AnalysisResultType("Combined Center of Pressure in Each Axis")]
		CopAggregated,
		[AnalysisResultType("Center of Pressure on Back Plate in Each Axis")]
		CopBack,
		/// <summary>
		/// The combined and back-plate members pass only a label, while the front-plate
		/// counterparts pass an explicit false. Members written with only a label get whatever the
		/// attribute supplies for the arguments left out.
		/// </summary>
		[AnalysisResultType("Center of Pressure on Front Plate in Each Axis", false)]
		CopFront,
		[AnalysisResultType("Combined Force in Each Axis")]
		ForcesAggregated,
		/// <summary>
		/// The three aggregated per-axis maxima are separate keys, so a result set can hold Fz
		/// without also holding Fx or Fy.
		/// </summary>
		[AnalysisResultType("Aggregated Max Fz")]
		ForcesAggMaxFz,
		[AnalysisResultType("Aggregated Max Fy")]
		ForcesAggMaxFy,
		[AnalysisResultType("Aggregated Max Fx")]
		ForcesAggMaxFx,
		[AnalysisResultType("Average Force in Z-Axis", false)]
		ForcesAverageFz,
		/// <summary>
		/// Many metrics come as a base member followed by Avg, Max and Min siblings. Each sibling
		/// is its own dictionary key, so storing a summary value never overwrites the statistic
		/// held under the base member.
		/// </summary>
		[AnalysisResultType("Average Force in Z-Axis Avg", false)]
		ForcesAverageFzAvg,
		[AnalysisResultType("Average Force in Z-Axis Max", false)]
		ForcesAverageFzMax,
		[AnalysisResultType("Average Force in Z-Axis Min", false)]
		ForcesAverageFzMin,
		[AnalysisResultType("Force of Back Plate in Each Axis")]
		ForcesBack,
		[AnalysisResultType("Back Plate Max Fx", false)]
		ForcesBackMaxFx,
		[AnalysisResultType("Back plate max Fy", false)]
		ForcesBackMaxFy,
		[AnalysisResultType("Back plate max Fz", false)]
		ForcesBackMaxFz,
		[AnalysisResultType("Force of Front Plate in Each Axis", false)]
		ForcesFront,
		[AnalysisResultType("Front Plate Max Fx", false)]
		ForcesFrontMaxFx,
		[AnalysisResultType("Front Plate Max Fy", false)]
		ForcesFrontMaxFy,
		[AnalysisResultType("FrontPlate Max Fz", false)]
		ForcesFrontMaxFz,
		/// <summary>
		/// User traits such as handedness and weight share this key space with measured results, so
		/// they are stored and fetched through the same results dictionary.
		/// </summary>
		[AnalysisResultType("User Left Handed", false)]
		IsLeftHanded,
		[AnalysisResultType("Combined Moment/Torque in Each Axis")]
		MomentAggregated,
		[AnalysisResultType("Moment/Torque on Back Plate in Each Axis")]
		MomentBack,
		[AnalysisResultType("Moment/Torque on Front Plate in Each Axis", false)]
		MomentFront,
		[AnalysisResultType("Reps Used (Best Performing)", false)]
		BestPerformingReps,
		[AnalysisResultType("User Weight", false)]
		Weight,
		[AnalysisResultType("Acceleration", false)]
		Accel,
		/// <summary>
		/// Among the jump members, the phase timestamps (braking, landing, propulsion, takeoff,
		/// unweighting), the concentric, eccentric and switch impulse families, and switch time
		/// pass a third true argument. Contact time, eccentric RFD, flight time, jump height and
		/// RSI do not.
		/// </summary>
		[AnalysisResultType("Braking Phase Start Timestamp", false, true)]
		BrakingStartTime,
		[AnalysisResultType("Concentric Impulse", false, true)]
		ConcentricImpulse,
		[AnalysisResultType("Concentric Impulse Avg", false, true)]
		ConcentricImpulseAvg,
		[AnalysisResultType("Concentric Impulse Max", false, true)]
		ConcentricImpulseMax,
		[AnalysisResultType("Concentric Impulse Min", false, true)]
		ConcentricImpulseMin,
		[AnalysisResultType("Contact Time", false)]
		ContactTime,
		[AnalysisResultType("Contact Time Avg", false)]
		ContactTimeAvg,
		[AnalysisResultType("Contact Time Max", false)]
		ContactTimeMax,
		[AnalysisResultType("Contact Time Min", false)]
		ContactTimeMin,
		[AnalysisResultType("Eccentric Impulse", false, true)]
		EccentricImpulse,
		[AnalysisResultType("Eccentric Impulse Avg", false, true)]
		EccentricImpulseAvg,
		[AnalysisResultType("Eccentric Impulse Max", false, true)]
		EccentricImpulseMax,
		[AnalysisResultType("Eccentric Impulse Min", false, true)]
		EccentricImpulseMin,
		[AnalysisResultType("Eccentric RFD", false)]
		EccentricRfd,
		[AnalysisResultType("Eccentric RFD Avg", false)]
		EccentricRfdAvg,
		[AnalysisResultType("Eccentric RFD Max", false)]
		EccentricRfdMax,
		[AnalysisResultType("Eccentric RFD Min", false)]
		EccentricRfdMin,
		/// <summary>
		/// FlightTime has the value 44, and FlightDuration at the end of the enum is declared equal
		/// to it. Both names are therefore one dictionary key, a switch cannot list them as
		/// separate cases, and parsing either name yields 44. Both carry identical attribute
		/// arguments, so reading the attribute through either field gives the same label and flag.
		/// </summary>
		[AnalysisResultType("Flight Time", false)]
		FlightTime,
		[AnalysisResultType("Flight Time Avg", false)]
		FlightTimeAvg,
		[AnalysisResultType("Flight Time Max", false)]
		FlightTimeMax,
		[AnalysisResultType("Flight Time Min", false)]
		FlightTimeMin,
		[AnalysisResultType("Jump Height", false)]
		JumpHeight,
		[AnalysisResultType("Jump Height Avg", false)]
		JumpHeightAvg,
		[AnalysisResultType("Jump Height Max", false)]
		JumpHeightMax,
		[AnalysisResultType("Jump Height Min", false)]
		JumpHeightMin,
		[AnalysisResultType("Landing Timestamp", false, true)]
		LandingTime,
		[AnalysisResultType("Number of Jumps", false)]
		NumberOfJumps,
		[AnalysisResultType("Position", false)]
		Position,
		[AnalysisResultType("Propulsion Phase Start Timestamp", false, true)]
		PropulsionStartTime,
		[AnalysisResultType("RSI (Flight Time / Contact Time)", false)]
		Rsi,
		[AnalysisResultType("RSI Avg (Flight Time / Contact Time)", false)]
		RsiAvg,
		[AnalysisResultType("RSI Max (Flight Time / Contact Time)", false)]
		RsiMax,
		[AnalysisResultType("RSI Min (Flight Time / Contact Time)", false)]
		RsiMin,
		[AnalysisResultType("RSImod (Max Jump Height / Contact Time)", false)]
		RsiMod,
		[AnalysisResultType("RSImod Avg (Max Jump Height / Contact Time)", false)]
		RsiModAvg,
		[AnalysisResultType("RSImod Max (Max Jump Height / Contact Time)", false)]
		RsiModMax,
		[AnalysisResultType("RSImod Min (Max Jump Height / Contact Time)", false)]
		RsiModMin,
		[AnalysisResultType("Switch Impulse", false, true)]
		SwitchImpulse,
		[AnalysisResultType("Switch Impulse Avg", false, true)]
		SwitchImpulseAvg,
		[AnalysisResultType("Switch Impulse Max", false, true)]
		SwitchImpulseMax,
		[AnalysisResultType("Switch Impulse Min", false, true)]
		SwitchImpulseMin,
		[AnalysisResultType("Switch Time", false, true)]
		SwitchTime,
		[AnalysisResultType("Switch Time Avg", false, true)]
		SwitchTimeAvg,
		[AnalysisResultType("Switch Time Max", false, true)]
		SwitchTimeMax,
		[AnalysisResultType("Switch Time Min", false, true)]
		SwitchTimeMin,
		[AnalysisResultType("Takeoff Timestamp", false, true)]
		TakeoffTime,
		[AnalysisResultType("Velocity", false)]
		Velocity,
		[AnalysisResultType("Unweighting Phase Start Timestamp", false, true)]
		UnweightingStartTime,
		/// <summary>
		/// BackFxAtMaxFrontFx is one of only two members in this later group that pass just a
		/// label, the other being HorizontalAccelBackFootImpulse. Every other member from here down
		/// passes an explicit false or more.
		/// </summary>
		[AnalysisResultType("Back Plate Fx During Max Front Plate Fx")]
		BackFxAtMaxFrontFx,
		[AnalysisResultType("Back Shift Impulse", false)]
		BackShiftImpulse,
		[AnalysisResultType("BackSwing Rate of Force Development Torque", false)]
		BackSwingRfdTorque,
		[AnalysisResultType("Ball Impact Timestamp", false)]
		BallImpactTime,
		[AnalysisResultType("Deceleration Ratio (Drive impulse / Deceleration impulse)", false)]
		DecelerationRatio,
		[AnalysisResultType("DownSwing Rate of Force Development Torque", false)]
		DownSwingRfdTorque,
		/// <summary>
		/// Phase results are split into start, end and peak values plus matching timestamps, each
		/// its own member, so a phase boundary and the force at it are stored as two separate
		/// statistics.
		/// </summary>
		[AnalysisResultType("Drive Average Fz", false)]
		DriveAvgFz,
		[AnalysisResultType("Drive End Fz", false)]
		DriveEndFz,
		[AnalysisResultType("Drive End Timestamp", false)]
		DriveEndTime,
		[AnalysisResultType("Drive Impulse", false)]
		DriveImpulse,
		[AnalysisResultType("Drive Max Fz", false)]
		DriveMaxFz,
		[AnalysisResultType("Drive Max Fz Timestamp", false)]
		DriveMaxFzTime,
		[AnalysisResultType("Drive Phase Start Fz", false)]
		DriveStartFz,
		[AnalysisResultType("Drive Phase Start Timestamp", false)]
		DriveStartTime,
		[AnalysisResultType("Front Foot Off Timestamp", false)]
		FrontFootOffTime,
		[AnalysisResultType("Front Foot on Timestamp", false)]
		FrontFootOnTime,
		[AnalysisResultType("Efficiency Fx (Deceleration Max Fx / Min Fx)", false)]
		FxEfficiency,
		[AnalysisResultType("Acceleration Average Impulse Fx", false)]
		HorizontalAccelAvgImpulse,
		[AnalysisResultType("Horizontal Acceleration Back Foot Impulse")]
		HorizontalAccelBackFootImpulse,
		[AnalysisResultType("Acceleration Impulse Fx", false)]
		HorizontalAccelImpulse,
		[AnalysisResultType("Acceleration Min Fx", false)]
		HorizontalAccelMinFx,
		[AnalysisResultType("Acceleration Min Fx Timestamp", false)]
		HorizontalAccelMinFxTime,
		[AnalysisResultType("Horizontal Acceleration Phase Start Fx", false)]
		HorizontalAccelStartFx,
		[AnalysisResultType("Horizontal Acceleration Phase Start Timestamp", false)]
		HorizontalAccelStartFxTime,
		[AnalysisResultType("Deceleration Average Impulse Fx", false)]
		HorizontalDecelAvgImpulse,
		[AnalysisResultType("Horizontal Deceleration End Fz", false)]
		HorizontalDecelEndFx,
		[AnalysisResultType("Horizontal Deceleration End Timestamp", false)]
		HorizontalDecelEndTime,
		[AnalysisResultType("Horizontal Deceleration Front Foot Impulse", false)]
		HorizontalDecelFrontFootImpulse,
		[AnalysisResultType("Deceleration Impulse Fx", false)]
		HorizontalDecelImpulse,
		[AnalysisResultType("Deceleration Max Fx", false)]
		HorizontalDecelMaxFx,
		[AnalysisResultType("Deceleration Max Fx Timestamp", false)]
		HorizontalDecelMaxFxTime,
		[AnalysisResultType("Horizontal Deceleration Phase Start Fx", false)]
		HorizontalDecelStartFx,
		[AnalysisResultType("Horizontal Deceleration Phase Start Timestamp", false)]
		HorizontalDecelStartFxTime,
		[AnalysisResultType("Impulse Efficiency (Deceleration Impulse / Acceleration Impulse)", false)]
		ImpulseEfficiency,
		[AnalysisResultType("Load Average Fz", false)]
		LoadAvgFz,
		[AnalysisResultType("Load Impulse", false)]
		LoadImpulse,
		[AnalysisResultType("Load Min Fz", false)]
		LoadMinFz,
		[AnalysisResultType("Load Min Fz Timestamp", false)]
		LoadMinFzTime,
		[AnalysisResultType("Load Quality Fx", false)]
		LoadQualityFx,
		[AnalysisResultType("Load Quality Fz", false)]
		LoadQualityFz,
		[AnalysisResultType("Load Phase Start Fz", false)]
		LoadStartFz,
		[AnalysisResultType("Load Phase Start Timestamp", false)]
		LoadStartTime,
		[AnalysisResultType("Propulsion End Timestamp", false)]
		PropulsionEndTime,
		[AnalysisResultType("Rate of Force Development Fx", false)]
		RfdFx,
		[AnalysisResultType("Rate of Force Development Fz", false)]
		RfdFz,
		[AnalysisResultType("Rate of Force Development Torque", false)]
		RfdTorque,
		[AnalysisResultType("Rotational Deceleration End Torque", false)]
		RotationalDecelEndTorque,
		[AnalysisResultType("Rotational Deceleration End Timestamp", false)]
		RotationalDecelEndTime,
		[AnalysisResultType("Rotational Acceleration Max Torque Timestamp", false)]
		RotationalAccelMaxTime,
		[AnalysisResultType("Rotational Acceleration Max Torque", false)]
		RotationalAccelMaxTorque,
		[AnalysisResultType("Rotational Deceleration Max Torque Timestamp", false)]
		RotationalDecelMaxTime,
		[AnalysisResultType("Rotational Deceleration Max Torque", false)]
		RotationalDecelMaxTorque,
		[AnalysisResultType("Rotational Acceleration Phase Start Torque", false)]
		RotationalAccelStartTorque,
		[AnalysisResultType("Rotational Acceleration Phase Start Timestamp", false)]
		RotationalAccelStartTime,
		[AnalysisResultType("Rotational Deceleration Phase Start Timestamp", false)]
		RotationalDecelStartTime,
		[AnalysisResultType("Rotational Deceleration Phase Start Torque", false)]
		RotationalDecelStartTorque,
		[AnalysisResultType("Swing End Timestamp", false)]
		SwingEndTime,
		[AnalysisResultType("Swing Initiation Timestamp", false)]
		SwingInitiationTime,
		[AnalysisResultType("Top of Back Swing Timestamp", false)]
		TopOfBackSwingTime,
		[AnalysisResultType("Vertical Moment Deceleration End Timestamp", false)]
		VerticalMomentDecelEndTime,
		[AnalysisResultType("Vertical Moment Deceleration Start Timestamp", false)]
		VerticalMomentAccelStartTime,
		[AnalysisResultType("X-axis Timing Ratio", false)]
		XAxisTiming,
		/// <summary>
		/// StartOfMovementTime through PeakForceTime, and HoldVariability below, pass a third true
		/// argument. The later StartTimestampForMovement and EndTimestampForMovement have labels
		/// that differ from these only in the letter case of "timestamp", yet they are distinct
		/// members with their own values.
		/// </summary>
		[AnalysisResultType("Start of Movement timestamp", false, true)]
		StartOfMovementTime,
		[AnalysisResultType("End of Movement timestamp", false, true)]
		EndOfMovementTime,
		[AnalysisResultType("Start of Hold timestamp", false, true)]
		StartOfHoldTime,
		[AnalysisResultType("End of Hold timestamp", false, true)]
		EndOfHoldTime,
		[AnalysisResultType("Peak Force timestamp", false, true)]
		PeakForceTime,
		/// <summary>
		/// Each fixed time offset is its own member, so ForceAt30 to ForceAt250 fill seven
		/// consecutive values. Another offset needs a new member, and placing it inside this run
		/// would renumber everything after it.
		/// </summary>
		[AnalysisResultType("Force at 30 ms", false)]
		ForceAt30,
		[AnalysisResultType("Force at 50 ms", false)]
		ForceAt50,
		[AnalysisResultType("Force at 90 ms", false)]
		ForceAt90,
		[AnalysisResultType("Force at 100 ms", false)]
		ForceAt100,
		[AnalysisResultType("Force at 150 ms", false)]
		ForceAt150,
		[AnalysisResultType("Force at 200 ms", false)]
		ForceAt200,
		[AnalysisResultType("Force at 250 ms", false)]
		ForceAt250,
		[AnalysisResultType("Hold Variability", false, true)]
		HoldVariability,
		[AnalysisResultType("Length of Pull", false)]
		LengthOfPull,
		[AnalysisResultType("Peak Vertical Force", false)]
		PeakForceFz,
		[AnalysisResultType("Peak Vertical Force Avg", false)]
		PeakForceFzAvg,
		[AnalysisResultType("Peak Vertical Force Max", false)]
		PeakForceFzMax,
		[AnalysisResultType("Peak Vertical Force Min", false)]
		PeakForceFzMin,
		/// <summary>
		/// RfdAt30 to RfdAt250 mirror the ForceAt offsets one for one and are followed by RfdTotal.
		/// </summary>
		[AnalysisResultType("Rate of Force Development at 30 ms", false)]
		RfdAt30,
		[AnalysisResultType("Rate of Force Development at 50 ms", false)]
		RfdAt50,
		[AnalysisResultType("Rate of Force Development at 90 ms", false)]
		RfdAt90,
		[AnalysisResultType("Rate of Force Development at 100 ms", false)]
		RfdAt100,
		[AnalysisResultType("Rate of Force Development at 150 ms", false)]
		RfdAt150,
		[AnalysisResultType("Rate of Force Development at 200 ms", false)]
		RfdAt200,
		[AnalysisResultType("Rate of Force Development at 250 ms", false)]
		RfdAt250,
		[AnalysisResultType("Rate of Force Development Total", false)]
		RfdTotal,
		[AnalysisResultType("Thigh Pull Impulse", false)]
		ThighPullImpulse,
		[AnalysisResultType("Time to Peak Force", false)]
		TimeToPeakForceFz,
		/// <summary>
		/// NumberOfPushUps and the plain Impulse Avg, Max and Min pass the third true argument,
		/// while the neighbouring peak force and RFD summaries do not.
		/// </summary>
		[AnalysisResultType("Number of Push Ups", false, true)]
		NumberOfPushUps,
		[AnalysisResultType("Impulse Average", false, true)]
		ImpulseAvg,
		[AnalysisResultType("Impulse Max", false, true)]
		ImpulseMax,
		[AnalysisResultType("Impulse Min", false, true)]
		ImpulseMin,
		[AnalysisResultType("Peak Force Average", false)]
		PeakForceAvg,
		[AnalysisResultType("Peak Force Max", false)]
		PeakForceMax,
		[AnalysisResultType("Peak Force Min", false)]
		PeakForceMin,
		[AnalysisResultType("Rate of Force Development Average", false)]
		RfdAvg,
		[AnalysisResultType("Rate of Force Development Max", false)]
		RfdMax,
		[AnalysisResultType("Rate of Force Development Min", false)]
		RfdMin,
		[AnalysisResultType("Sway Velocity Average", false)]
		SwayVelocityAvg,
		[AnalysisResultType("Sway Velocity Max", false)]
		SwayVelocityMax,
		[AnalysisResultType("Center of Pressure Excursion X-Axis Max", false)]
		CopXExcursionMax,
		[AnalysisResultType("Center of Pressure Excursion Y-Axis Max", false)]
		CopYExcursionMax,
		[AnalysisResultType("Center of Pressure Area", false)]
		CopArea,
		/// <summary>
		/// ReachDistance3 is 182, the last member numbered implicitly from Unknown, and the block
		/// below is pinned relative to it.
		/// </summary>
		[AnalysisResultType("Reach Distance 1", false)]
		ReachDistance1,
		[AnalysisResultType("Reach Distance 2", false)]
		ReachDistance2,
		[AnalysisResultType("Reach Distance 3", false)]
		ReachDistance3,

		// Phase durations and timestamps 110 Bookmarks/BookmarksAnalysisKCS maps bookmarks to.
		[AnalysisResultType("Load to Swing Initiation", false)]
		LoadToSwingInitiation = ReachDistance3 + 1,
		[AnalysisResultType("Swing Initiation to Contact", false)]
		SwingInitiationToContact,
		[AnalysisResultType("Contact to Next Load Start", false)]
		ContactToNextLoadStart,
		/// <summary>
		/// The three vertical-jump durations are separate keys from UnweightingStartTime,
		/// BrakingStartTime and PropulsionStartTime, so a duration and the timestamps it spans are
		/// stored independently.
		/// </summary>
		[AnalysisResultType("Unweighting Duration", false)]
		UnweightingDurationForVerticalJump,
		[AnalysisResultType("Braking Duration", false)]
		BrakingDurationForVerticalJump,
		[AnalysisResultType("Concentric Duration", false)]
		ConcentricDurationForVerticalJump,
		[AnalysisResultType("Landing Duration", false)]
		LandingDuration,
		/// <summary>
		/// StartTimestampForMovement through EndTimestampForMovement pass the third true argument
		/// like the earlier movement and hold timestamps, while the durations above them do not.
		/// </summary>
		[AnalysisResultType("Start of Movement Timestamp", false, true)]
		StartTimestampForMovement,
		[AnalysisResultType("Effective Start of Hold Timestamp", false, true)]
		EffectiveStartTimestampForHold,
		[AnalysisResultType("Peak Load Timestamp", false, true)]
		PeakTimestampForLoad,
		[AnalysisResultType("Effective End of Hold Timestamp", false, true)]
		EffectiveEndTimestampForHold,
		[AnalysisResultType("End of Movement Timestamp", false, true)]
		EndTimestampForMovement,

		// Same meaning as FlightTime; ToString may print the alias.
		[AnalysisResultType("Flight Time", false)]
		FlightDuration = FlightTime
	}
}
