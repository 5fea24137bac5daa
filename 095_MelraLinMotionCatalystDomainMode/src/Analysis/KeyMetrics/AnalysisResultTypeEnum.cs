/*
 * Defines the identifiers for the kinds of key-metric statistic an analysis can report, each
 * tagged with an AnalysisResultType attribute that carries its display text and, on some members,
 * one or two boolean flags. Results are stored and found by these values:
 * IAnalysisResults.AllResults and GetResult, and the IKeyMetricAnalysisSource cache, all key
 * statistics by this type. Members come in families: center of pressure, per-plate forces and
 * moments, jump and RSI metrics, movement phases, swing timing and isometric pull metrics. A
 * family is often a base value followed by Avg, Max and Min variants.
 */
using MelraLin.DomainModel.Core;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;

/// <summary>
/// Unknown through StaticMass have explicit values from 0 to 195. Every member after StaticMass
/// takes the previous value plus one, so each later member's number depends on its position in the
/// list.
/// </summary>
public enum AnalysisResultTypeEnum
{
	/// <summary>
	/// Zero makes Unknown the default value, so an uninitialised field or
	/// default(AnalysisResultTypeEnum) reads as Unknown rather than as a real metric.
	/// </summary>
	[AnalysisResultType("Unknown")]
	Unknown = 0,

	[AnalysisResultType("Acceleration")]
	Accel = 1,

	/// <summary>
	/// The second attribute argument is true here and on several other aggregated and back-plate
	/// entries, such as ForcesAggregated, the ForcesAggMax entries, MomentBack and
	/// HorizontalAccelBackFootImpulse. The matching front-plate entries omit it. What the flag
	/// changes is decided by AnalysisResultTypeAttribute.
	/// </summary>
	[AnalysisResultType("Combined Center of Pressure in Each Axis", true)]
	CopAggregated = 2,

	[AnalysisResultType("Center of Pressure on Back Plate in Each Axis", true)]
	CopBack = 3,

	[AnalysisResultType("Center of Pressure on Front Plate in Each Axis")]
	CopFront = 4,

	[AnalysisResultType("Combined Force in Each Axis", true)]
	ForcesAggregated = 5,

	[AnalysisResultType("Aggregated Max Fz", true)]
	ForcesAggMaxFz = 6,

	[AnalysisResultType("Aggregated Max Fy", true)]
	ForcesAggMaxFy = 7,

	[AnalysisResultType("Aggregated Max Fx", true)]
	ForcesAggMaxFx = 8,

	/// <summary>
	/// A base entry is followed by its Avg, Max and Min entries, here 9 to 12. Each is a separate
	/// key, so one result set can hold the base value and its summaries side by side.
	/// </summary>
	[AnalysisResultType("Average Force in Z-Axis")]
	ForcesAverageFz = 9,

	[AnalysisResultType("Average Force in Z-Axis Avg")]
	ForcesAverageFzAvg = 10,

	[AnalysisResultType("Average Force in Z-Axis Max")]
	ForcesAverageFzMax = 11,

	[AnalysisResultType("Average Force in Z-Axis Min")]
	ForcesAverageFzMin = 12,

	[AnalysisResultType("Force of Back Plate in Each Axis", true)]
	ForcesBack = 13,

	[AnalysisResultType("Back Plate Max Fx")]
	ForcesBackMaxFx = 14,

	[AnalysisResultType("Back plate max Fy")]
	ForcesBackMaxFy = 15,

	[AnalysisResultType("Back plate max Fz")]
	ForcesBackMaxFz = 16,

	[AnalysisResultType("Force of Front Plate in Each Axis")]
	ForcesFront = 17,

	[AnalysisResultType("Front Plate Max Fx")]
	ForcesFrontMaxFx = 18,

	[AnalysisResultType("Front Plate Max Fy")]
	ForcesFrontMaxFy = 19,

	[AnalysisResultType("FrontPlate Max Fz")]
	ForcesFrontMaxFz = 20,

	/// <summary>
	/// IsLeftHanded and Weight describe the user rather than a measurement, yet they share the same
	/// key space, so they travel in the same result set as the metrics.
	/// </summary>
	[AnalysisResultType("User Left Handed")]
	IsLeftHanded = 21,

	[AnalysisResultType("Combined Moment/Torque in Each Axis", true)]
	MomentAggregated = 22,

	[AnalysisResultType("Moment/Torque on Back Plate in Each Axis", true)]
	MomentBack = 23,

	[AnalysisResultType("Moment/Torque on Front Plate in Each Axis")]
	MomentFront = 24,

	[AnalysisResultType("Position")]
	Position = 25,

	[AnalysisResultType("Reps Used (Best Performing)")]
	BestPerformingReps = 26,

	[AnalysisResultType("Velocity")]
	Velocity = 27,

	[AnalysisResultType("User Weight")]
	Weight = 28,

	[AnalysisResultType("Contact Time")]
	ContactTime = 29,

	[AnalysisResultType("Contact Time Avg")]
	ContactTimeAvg = 30,

	[AnalysisResultType("Contact Time Max")]
	ContactTimeMax = 31,

	[AnalysisResultType("Contact Time Min")]
	ContactTimeMin = 32,

	/// <summary>
	/// JumpHeight and JumpHeightFlightTime are distinct keys whose labels name two ways of getting
	/// the height. The Avg, Max and Min entries that follow name no method.
	/// </summary>
	[AnalysisResultType("Jump Height (impulse)")]
	JumpHeight = 33,

	[AnalysisResultType("Jump Height (flight time)")]
	JumpHeightFlightTime = 34,

	[AnalysisResultType("Jump Height Avg")]
	JumpHeightAvg = 35,

	[AnalysisResultType("Jump Height Max")]
	JumpHeightMax = 36,

	[AnalysisResultType("Jump Height Min")]
	JumpHeightMin = 37,

	/// <summary>
	/// Time spent and percentage of time spent are separate keys throughout the list, for example
	/// BrakingTime 66 and BrakingTimePercentage 67.
	/// </summary>
	[AnalysisResultType("Time Spent In Normalization")]
	NormalizationTime = 38,

	[AnalysisResultType("Percentage Time Spent In Normalization")]
	NormalizationTimePercentage = 39,

	[AnalysisResultType("Number of Jumps")]
	NumberOfJumps = 40,

	/// <summary>
	/// The parenthesised formula in the RSI labels is display text only; the enum labels the value
	/// and computes nothing.
	/// </summary>
	[AnalysisResultType("RSI (Flight Time / Contact Time)")]
	Rsi = 41,

	[AnalysisResultType("RSI Avg (Flight Time / Contact Time)")]
	RsiAvg = 42,

	[AnalysisResultType("RSI Max (Flight Time / Contact Time)")]
	RsiMax = 43,

	[AnalysisResultType("RSI Min (Flight Time / Contact Time)")]
	RsiMin = 44,

	[AnalysisResultType("RSImod (Max Jump Height / Contact Time)")]
	RsiMod = 45,

	[AnalysisResultType("RSImod Avg (Max Jump Height / Contact Time)")]
	RsiModAvg = 46,

	[AnalysisResultType("RSImod Max (Max Jump Height / Contact Time)")]
	RsiModMax = 47,

	[AnalysisResultType("RSImod Min (Max Jump Height / Contact Time)")]
	RsiModMin = 48,

	[AnalysisResultType("Squat Jump Total Duration")]
	SquatJumpDuration = 49,

	[AnalysisResultType("Switch Impulse")]
	SwitchImpulse = 50,

	/// <summary>
	/// The third attribute argument is true for these switch summaries and times. Later it is also
	/// true for the Braking, Deceleration, Flight, Landing, Propulsion and Unweighing start
	/// timestamps, the movement and hold timestamps, HoldVariability, NumberOfPushUps and
	/// ImpulseAvg, ImpulseMax and ImpulseMin.
	/// </summary>
	[AnalysisResultType("Switch Impulse Avg", false, true)]
	SwitchImpulseAvg = 51,

	[AnalysisResultType("Switch Impulse Max", false, true)]
	SwitchImpulseMax = 52,

	[AnalysisResultType("Switch Impulse Min", false, true)]
	SwitchImpulseMin = 53,

	[AnalysisResultType("Switch Time", false, true)]
	SwitchTime = 54,

	[AnalysisResultType("Switch Time Avg", false, true)]
	SwitchTimeAvg = 55,

	[AnalysisResultType("Switch Time Max", false, true)]
	SwitchTimeMax = 56,

	[AnalysisResultType("Switch Time Min", false, true)]
	SwitchTimeMin = 57,

	/// <summary>
	/// The Braking, Concentric, Landing and Propulsion families each repeat force, impulse, power,
	/// RFD, RPD, time and velocity entries, but not every phase has every kind. For example, no
	/// ConcentricTimePercentage exists, so check the list before assuming a member does.
	/// </summary>
	[AnalysisResultType("Braking Force Avg")]
	BrakingForceAvg = 58,

	[AnalysisResultType("Braking Force Max")]
	BrakingForceMax = 59,

	[AnalysisResultType("Braking Impulse")]
	BrakingImpulse = 60,

	[AnalysisResultType("Braking Power Avg")]
	BrakingPowerAvg = 61,

	[AnalysisResultType("Braking Power Max")]
	BrakingPowerMax = 62,

	[AnalysisResultType("Braking Rate of Force Development")]
	BrakingRfd = 63,

	[AnalysisResultType("Braking Rate of Power Development")]
	BrakingRpd = 64,

	[AnalysisResultType("Braking Phase Start Timestamp", false, true)]
	BrakingStartTime = 65,

	[AnalysisResultType("Time Spent In Braking")]
	BrakingTime = 66,

	[AnalysisResultType("Percentage Time Spent In Braking")]
	BrakingTimePercentage = 67,

	[AnalysisResultType("Braking Velocity Avg")]
	BrakingVelocityAvg = 68,

	[AnalysisResultType("Braking Velocity Min")]
	BrakingVelocityMin = 69,

	[AnalysisResultType("Braking Velocity Max")]
	BrakingVelocityMax = 70,

	[AnalysisResultType("Concentric Force Avg")]
	ConcentricForceAvg = 71,

	[AnalysisResultType("Concentric Force Max")]
	ConcentricForceMax = 72,

	[AnalysisResultType("Concentric Impulse")]
	ConcentricImpulse = 73,

	[AnalysisResultType("Concentric Impulse Avg")]
	ConcentricImpulseAvg = 74,

	[AnalysisResultType("Concentric Impulse Max")]
	ConcentricImpulseMax = 75,

	[AnalysisResultType("Concentric Impulse Min")]
	ConcentricImpulseMin = 76,

	[AnalysisResultType("Concentric Power Avg")]
	ConcentricPowerAvg = 77,

	[AnalysisResultType("Concentric Power Max")]
	ConcentricPowerMax = 78,

	[AnalysisResultType("Concentric Rate of Force Development")]
	ConcentricRfd = 79,

	[AnalysisResultType("Concentric Rate of Power Development")]
	ConcentricRpd = 80,

	[AnalysisResultType("Time Spent In Concentric Phase")]
	ConcentricTime = 81,

	[AnalysisResultType("Time to Max Concentric Force")]
	ConcentricTimeToMaxForce = 82,

	[AnalysisResultType("Concentric Velocity Max")]
	ConcentricVelocityMax = 83,

	[AnalysisResultType("Deceleration Force Avg")]
	DecelerationForceAvg = 84,

	[AnalysisResultType("Deceleration Impulse")]
	DecelerationImpulse = 85,

	[AnalysisResultType("Deceleration Rate of Force Development")]
	DecelerationRfd = 86,

	[AnalysisResultType("Deceleration Rate of Power Development")]
	DecelerationRpd = 87,

	[AnalysisResultType("Deceleration Phase Start Timestamp", false, true)]
	DecelerationStartTime = 88,

	[AnalysisResultType("Eccentric Impulse")]
	EccentricImpulse = 89,

	[AnalysisResultType("Eccentric Impulse Avg")]
	EccentricImpulseAvg = 90,

	[AnalysisResultType("Eccentric Impulse Max")]
	EccentricImpulseMax = 91,

	[AnalysisResultType("Eccentric Impulse Min")]
	EccentricImpulseMin = 92,

	[AnalysisResultType("Eccentric Rate of Force Development")]
	EccentricRfd = 93,

	[AnalysisResultType("Eccentric Rate of Force Development Avg")]
	EccentricRfdAvg = 94,

	[AnalysisResultType("Eccentric Rate of Force Development Max")]
	EccentricRfdMax = 95,

	[AnalysisResultType("Eccentric Rate of Force Development Min")]
	EccentricRfdMin = 96,

	[AnalysisResultType("Flight Time")]
	FlightTime = 97,

	[AnalysisResultType("Flight Time Avg")]
	FlightTimeAvg = 98,

	[AnalysisResultType("Flight Time Max")]
	FlightTimeMax = 99,

	[AnalysisResultType("Flight Time Min")]
	FlightTimeMin = 100,

	[AnalysisResultType("Percentage Time Spent In Flight")]
	FlightTimePercentage = 101,

	[AnalysisResultType("Flight Phase Start Timestamp", false, true)]
	FlightStartTime = 102,

	[AnalysisResultType("Landing Force Avg")]
	LandingForceAvg = 103,

	[AnalysisResultType("Landing Force Max")]
	LandingForceMax = 104,

	[AnalysisResultType("Landing Impulse Force")]
	LandingImpulseForce = 105,

	[AnalysisResultType("Landing Power Avg")]
	LandingPowerAvg = 106,

	[AnalysisResultType("Landing Power Max")]
	LandingPowerMax = 107,

	[AnalysisResultType("Landing Rate of Force Development")]
	LandingRfd = 108,

	[AnalysisResultType("Landing Rate of Power Development")]
	LandingRpd = 109,

	[AnalysisResultType("Landing Phase Start Timestamp", false, true)]
	LandingStartTime = 110,

	[AnalysisResultType("Time Spent In Landing")]
	LandingTime = 111,

	[AnalysisResultType("Percentage Time Spent In Landing")]
	LandingTimePercentage = 112,

	[AnalysisResultType("Time to Max Landing Force")]
	LandingTimeToMaxForce = 113,

	[AnalysisResultType("Landing Velocity Avg")]
	LandingVelocityAvg = 114,

	[AnalysisResultType("Landing Velocity Max")]
	LandingVelocityMax = 115,

	[AnalysisResultType("Eccentric Landing Velocity Max")]
	LandingEccentricVelocityMax = 116,

	[AnalysisResultType("Concentric Landing Velocity Max")]
	LandingConcentricVelocityMax = 117,

	[AnalysisResultType("Propulsion Force Avg")]
	PropulsionForceAvg = 118,

	[AnalysisResultType("Propulsion Force Max")]
	PropulsionForceMax = 119,

	[AnalysisResultType("Propulsion Impulse")]
	PropulsionImpulse = 120,

	[AnalysisResultType("Propulsion Power Avg")]
	PropulsionPowerAvg = 121,

	[AnalysisResultType("Propulsion Power Max")]
	PropulsionPowerMax = 122,

	[AnalysisResultType("Propulsion Rate of Force Development")]
	PropulsionRfd = 123,

	[AnalysisResultType("Propulsion Rate of Power Development")]
	PropulsionRpd = 124,

	[AnalysisResultType("Propulsion Phase Start Timestamp", false, true)]
	PropulsionStartTime = 125,

	[AnalysisResultType("Time Spent In Propulsion")]
	PropulsionTime = 126,

	[AnalysisResultType("Percentage Time Spent In Propulsion")]
	PropulsionTimePercentage = 127,

	[AnalysisResultType("Propulsion Velocity Avg")]
	PropulsionVelocityAvg = 128,

	[AnalysisResultType("Propulsion Velocity Max")]
	PropulsionVelocityMax = 129,

	[AnalysisResultType("Unweighing Phase Start Timestamp", false, true)]
	UnweighingStartTime = 130,

	[AnalysisResultType("Time Spent In Unweighing")]
	UnweighingTime = 131,

	[AnalysisResultType("Percentage Time Spent In Unweighing")]
	UnweighingTimePercentage = 132,

	[AnalysisResultType("Back Plate Fx During Max Front Plate Fx", true)]
	BackFxAtMaxFrontFx = 133,

	[AnalysisResultType("Back Shift Impulse")]
	BackShiftImpulse = 134,

	[AnalysisResultType("BackSwing Rate of Force Development Torque")]
	BackSwingRfdTorque = 135,

	[AnalysisResultType("Ball Impact Timestamp")]
	BallImpactTime = 136,

	[AnalysisResultType("Deceleration Ratio (Drive impulse / Deceleration impulse)")]
	DecelerationRatio = 137,

	[AnalysisResultType("DownSwing Rate of Force Development Torque")]
	DownSwingRfdTorque = 138,

	[AnalysisResultType("Drive Average Fz")]
	DriveAvgFz = 139,

	[AnalysisResultType("Drive End Fz")]
	DriveEndFz = 140,

	[AnalysisResultType("Drive End Timestamp")]
	DriveEndTime = 141,

	[AnalysisResultType("Drive Impulse")]
	DriveImpulse = 142,

	[AnalysisResultType("Drive Max Fz")]
	DriveMaxFz = 143,

	[AnalysisResultType("Drive Max Fz Timestamp")]
	DriveMaxFzTime = 144,

	/// <summary>
	/// A timestamp and the force or torque read at that moment are separate keys, such as
	/// DriveStartFz 145 and DriveStartTime 146. A consumer needs both to place a phase start.
	/// </summary>
	[AnalysisResultType("Drive Phase Start Fz")]
	DriveStartFz = 145,

	[AnalysisResultType("Drive Phase Start Timestamp")]
	DriveStartTime = 146,

	[AnalysisResultType("Front Foot Off Timestamp")]
	FrontFootOffTime = 147,

	[AnalysisResultType("Front Foot on Timestamp")]
	FrontFootOnTime = 148,

	[AnalysisResultType("Efficiency Fx (Deceleration Max Fx / Min Fx)")]
	FxEfficiency = 149,

	[AnalysisResultType("Acceleration Average Impulse Fx")]
	HorizontalAccelAvgImpulse = 150,

	[AnalysisResultType("Horizontal Acceleration Back Foot Impulse", true)]
	HorizontalAccelBackFootImpulse = 151,

	[AnalysisResultType("Acceleration Impulse Fx")]
	HorizontalAccelImpulse = 152,

	[AnalysisResultType("Acceleration Min Fx")]
	HorizontalAccelMinFx = 153,

	[AnalysisResultType("Acceleration Min Fx Timestamp")]
	HorizontalAccelMinFxTime = 154,

	[AnalysisResultType("Horizontal Acceleration Phase Start Fx")]
	HorizontalAccelStartFx = 155,

	[AnalysisResultType("Horizontal Acceleration Phase Start Timestamp")]
	HorizontalAccelStartFxTime = 156,

	[AnalysisResultType("Deceleration Average Impulse Fx")]
	HorizontalDecelAvgImpulse = 157,

	[AnalysisResultType("Horizontal Deceleration End Fz")]
	HorizontalDecelEndFx = 158,

	[AnalysisResultType("Horizontal Deceleration End Timestamp")]
	HorizontalDecelEndTime = 159,

	[AnalysisResultType("Horizontal Deceleration Front Foot Impulse")]
	HorizontalDecelFrontFootImpulse = 160,

	[AnalysisResultType("Deceleration Impulse Fx")]
	HorizontalDecelImpulse = 161,

	[AnalysisResultType("Deceleration Max Fx")]
	HorizontalDecelMaxFx = 162,

	[AnalysisResultType("Deceleration Max Fx Timestamp")]
	HorizontalDecelMaxFxTime = 163,

	[AnalysisResultType("Horizontal Deceleration Phase Start Fx")]
	HorizontalDecelStartFx = 164,

	[AnalysisResultType("Horizontal Deceleration Phase Start Timestamp")]
	HorizontalDecelStartFxTime = 165,

	[AnalysisResultType("Impulse Efficiency (Deceleration Impulse / Acceleration Impulse)")]
	ImpulseEfficiency = 166,

	[AnalysisResultType("Load Average Fz")]
	LoadAvgFz = 167,

	[AnalysisResultType("Load Impulse")]
	LoadImpulse = 168,

	[AnalysisResultType("Load Min Fz")]
	LoadMinFz = 169,

	[AnalysisResultType("Load Min Fz Timestamp")]
	LoadMinFzTime = 170,

	[AnalysisResultType("Load Quality Fx")]
	LoadQualityFx = 171,

	[AnalysisResultType("Load Quality Fz")]
	LoadQualityFz = 172,

	[AnalysisResultType("Load Phase Start Fz")]
	LoadStartFz = 173,

	[AnalysisResultType("Load Phase Start Timestamp")]
	LoadStartTime = 174,

	[AnalysisResultType("Propulsion End Timestamp")]
	PropulsionEndTime = 175,

	[AnalysisResultType("Rate of Force Development Fx")]
	RfdFx = 176,

	[AnalysisResultType("Rate of Force Development Fz")]
	RfdFz = 177,

	[AnalysisResultType("Rate of Force Development Torque")]
	RfdTorque = 178,

	[AnalysisResultType("Rotational Deceleration End Torque")]
	RotationalDecelEndTorque = 179,

	[AnalysisResultType("Rotational Deceleration End Timestamp")]
	RotationalDecelEndTime = 180,

	[AnalysisResultType("Rotational Acceleration Max Torque Timestamp")]
	RotationalAccelMaxTime = 181,

	[AnalysisResultType("Rotational Acceleration Max Torque")]
	RotationalAccelMaxTorque = 182,

	[AnalysisResultType("Rotational Deceleration Max Torque Timestamp")]
	RotationalDecelMaxTime = 183,

	[AnalysisResultType("Rotational Deceleration Max Torque")]
	RotationalDecelMaxTorque = 184,

	[AnalysisResultType("Rotational Acceleration Phase Start Torque")]
	RotationalAccelStartTorque = 185,

	[AnalysisResultType("Rotational Acceleration Phase Start Timestamp")]
	RotationalAccelStartTime = 186,

	[AnalysisResultType("Rotational Deceleration Phase Start Timestamp")]
	RotationalDecelStartTime = 187,

	[AnalysisResultType("Rotational Deceleration Phase Start Torque")]
	RotationalDecelStartTorque = 188,

	[AnalysisResultType("Swing End Timestamp")]
	SwingEndTime = 189,

	[AnalysisResultType("Swing Initiation Timestamp")]
	SwingInitiationTime = 190,

	[AnalysisResultType("Top of Back Swing Timestamp")]
	TopOfBackSwingTime = 191,

	[AnalysisResultType("Vertical Moment Deceleration End Timestamp")]
	VerticalMomentDecelEndTime = 192,

	[AnalysisResultType("Vertical Moment Deceleration Start Timestamp")]
	VerticalMomentAccelStartTime = 193,

	[AnalysisResultType("X-axis Timing Ratio")]
	XAxisTiming = 194,

	[AnalysisResultType("Static Mass")]
	StaticMass = 195,

	/// <summary>
	/// This member is implicitly 196, one more than StaticMass, and the next ones follow as 197,
	/// 198 and so on. Inserting a member above any of them shifts all of their values. Appending at
	/// the end leaves existing values unchanged.
	/// </summary>
	[AnalysisResultType("Lateral Speed")]
	LateralSpeed,

	[AnalysisResultType("Peak Lateral Speed")]
	PeakLateralSpeed,

	[AnalysisResultType("Peak Lateral Time")]
	PeakLateralTime,

	[AnalysisResultType("Vertical Force")]
	VerticalForce,

	[AnalysisResultType("Peak Force")]
	PeakForce,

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
	/// ForceAt30 through ForceAt250 are 206 to 212 by implicit counting. The offset exists only in
	/// the name and label, so a new offset needs a new member.
	/// </summary>
	[AnalysisResultType("Force at 30 ms")]
	ForceAt30,

	[AnalysisResultType("Force at 50 ms")]
	ForceAt50,

	[AnalysisResultType("Force at 90 ms")]
	ForceAt90,

	[AnalysisResultType("Force at 100 ms")]
	ForceAt100,

	[AnalysisResultType("Force at 150 ms")]
	ForceAt150,

	[AnalysisResultType("Force at 200 ms")]
	ForceAt200,

	[AnalysisResultType("Force at 250 ms")]
	ForceAt250,

	[AnalysisResultType("Hold Variability", false, true)]
	HoldVariability,

	[AnalysisResultType("Length of Pull")]
	LengthOfPull,

	[AnalysisResultType("Peak Vertical Force")]
	PeakForceFz,

	[AnalysisResultType("Peak Vertical Force Avg")]
	PeakForceFzAvg,

	[AnalysisResultType("Peak Vertical Force Max")]
	PeakForceFzMax,

	[AnalysisResultType("Peak Vertical Force Min")]
	PeakForceFzMin,

	/// <summary>
	/// RfdAt30 through RfdAt250 mirror the ForceAt offsets and take 219 to 225.
	/// </summary>
	[AnalysisResultType("Rate of Force Development at 30 ms")]
	RfdAt30,

	[AnalysisResultType("Rate of Force Development at 50 ms")]
	RfdAt50,

	[AnalysisResultType("Rate of Force Development at 90 ms")]
	RfdAt90,

	[AnalysisResultType("Rate of Force Development at 100 ms")]
	RfdAt100,

	[AnalysisResultType("Rate of Force Development at 150 ms")]
	RfdAt150,

	[AnalysisResultType("Rate of Force Development at 200 ms")]
	RfdAt200,

	[AnalysisResultType("Rate of Force Development at 250 ms")]
	RfdAt250,

	[AnalysisResultType("Rate of Force Development Total")]
	RfdTotal,

	[AnalysisResultType("Thigh Pull Impulse")]
	ThighPullImpulse,

	[AnalysisResultType("Time to Peak Force")]
	TimeToPeakForceFz,

	[AnalysisResultType("Number of Push Ups", false, true)]
	NumberOfPushUps,

	/// <summary>
	/// ImpulseAvg, ImpulseMax and ImpulseMin (230 to 232) and PeakForceAvg, PeakForceMax and
	/// PeakForceMin (233 to 235) are different keys from family-specific ones like
	/// ConcentricImpulseAvg or PeakForceFzAvg. A lookup must name the exact member.
	/// </summary>
	[AnalysisResultType("Impulse Average", false, true)]
	ImpulseAvg,

	[AnalysisResultType("Impulse Max", false, true)]
	ImpulseMax,

	[AnalysisResultType("Impulse Min", false, true)]
	ImpulseMin,

	[AnalysisResultType("Peak Force Average")]
	PeakForceAvg,

	[AnalysisResultType("Peak Force Max")]
	PeakForceMax,

	[AnalysisResultType("Peak Force Min")]
	PeakForceMin,

	[AnalysisResultType("Rate of Force Development Average")]
	RfdAvg,

	[AnalysisResultType("Rate of Force Development Max")]
	RfdMax,

	[AnalysisResultType("Rate of Force Development Min")]
	RfdMin,

	/// <summary>
	/// The sway and center-of-pressure excursion entries (239 to 243) are single values. Their
	/// labels differ from CopAggregated, CopBack and CopFront near the top, which describe a value
	/// in each axis.
	/// </summary>
	[AnalysisResultType("Sway Velocity Average")]
	SwayVelocityAvg,

	[AnalysisResultType("Sway Velocity Max")]
	SwayVelocityMax,

	[AnalysisResultType("Center of Pressure Excursion X-Axis Max")]
	CopXExcursionMax,

	[AnalysisResultType("Center of Pressure Excursion Y-Axis Max")]
	CopYExcursionMax,

	[AnalysisResultType("Center of Pressure Area")]
	CopArea,

	[AnalysisResultType("Reach Distance 1")]
	ReachDistance1,

	[AnalysisResultType("Reach Distance 2")]
	ReachDistance2,

	[AnalysisResultType("Reach Distance 3")]
	ReachDistance3,

	/// <summary>
	/// StrideLength is 247, the highest value. The trailing comma lets a new member be appended
	/// below without editing this line, and appending keeps every existing value stable.
	/// </summary>
	[AnalysisResultType("Stride Length")]
	StrideLength,
}
