using System.Collections.Generic;
using System.Xml.Serialization;
using MelraLin.DomainModel.Core;
using MelraLin.DomainModel.DataSharing.Definitions;
using MelraLin.DomainModel.Session;
using MelraLin.DomainModel.Take;
using MelraLin.Utils.Types;
using System;

namespace MelraLin.Take.Export.Dto.v15
{
#if TAKE_V15_REPEATS // repeats of the v15 DTOs built from their own files (see README "Left out of the build"); Take and DataVisualsCalibrationHistory/ies below are built
    /// <summary>
    /// Serialized shape of the shaft fitting figures. Nullable measurements are left out of the XML
    /// when null, so a reader must treat a missing element as "not measured" rather than zero.
    /// </summary>
    [XmlRoot(ElementName = "ShaftFitting")]
    public class ShaftFitting
    {
        /// <summary>
        /// Provider and LastUpdate are non-nullable, so they are always written; an element missing
        /// on import deserializes to the enum's zero value and to DateTime.MinValue.
        /// </summary>
        [XmlElement(ElementName = "Provider")]
        public ShaftFittingProviderEnum Provider { get; set; }

        [XmlElement(ElementName = "Shaft")]
        public string Shaft { get; set; }

        [XmlElement(ElementName = "StaticMass")]
        public double? StaticMass { get; set; }

        [XmlElement(ElementName = "LateralSpeed")]
        public double? LateralSpeed { get; set; }

        [XmlElement(ElementName = "PeakLateralSpeed")]
        public double? PeakLateralSpeed { get; set; }

        [XmlElement(ElementName = "PeakLateralTime")]
        public double? PeakLateralTime { get; set; }

        [XmlElement(ElementName = "VerticalForce")]
        public double? VerticalForce { get; set; }

        [XmlElement(ElementName = "PeakForce")]
        public double? PeakForce { get; set; }

        [XmlElement(ElementName = "LastUpdate")]
        public DateTime LastUpdate { get; set; }
    }

    /// <summary>
    /// Camera lens correction data. Both arrays are written as repeated sibling elements, not a
    /// wrapped list, so their order in the XML is the element order in the array.
    /// </summary>
    [XmlRoot(ElementName = "LensIntrinsicsCorrection")]
    public class LensIntrinsicsCorrection
    {
        /// <summary>
        /// XmlElement on an array emits one CameraMatrix element per value; a null array writes
        /// nothing and reads back as null, while an empty array also writes nothing.
        /// </summary>
        [XmlElement(ElementName = "CameraMatrix")]
        public double[] CameraMatrix { get; set; }

        [XmlElement(ElementName = "DistortionCoefficients")]
        public double[] DistortionCoefficients { get; set; }
    }


    [XmlRoot(ElementName = "Session")]
    public class Session
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Stored as raw DateTime ticks (100 ns units since year 1), so a value of 0 reads back as
        /// the minimum date rather than as absent.
        /// </summary>
        [XmlElement(ElementName = "DateTicks")]
        public long DateTicks { get; set; }

        [XmlElement(ElementName = "TestSetName")]
        public string TestSetName { get; set; }

        [XmlElement(ElementName = "Type")]
        public SessionTypeEnum Type { get; set; }
    }

    [XmlRoot(ElementName = "ForcePlate")]
    public class ForcePlate
    {
        [XmlElement(ElementName = "DataFileName")]
        public string DataFileName { get; set; }

        [XmlElement(ElementName = "LayoutDeviceId")]
        public string LayoutDeviceId { get; set; }

        [XmlElement(ElementName = "ForcePlateId")]
        public string ForcePlateId { get; set; }
    }

    /// <summary>
    /// Wrapper element so that an empty or null list still has a distinct parent; XmlElement on the
    /// list flattens the items directly under it.
    /// </summary>
    [XmlRoot(ElementName = "ForcePlates")]
    public class ForcePlates
    {
        [XmlElement(ElementName = "ForcePlate")]
        public List<ForcePlate> ForcePlate { get; set; }
    }

    /// <summary>
    /// This version writes an empty Bookmarks element; any bookmark children from the older format
    /// are ignored on read because no member maps them.
    /// </summary>
    [XmlRoot(ElementName = "Bookmarks")]
    public class Bookmarks
    {
    }

    [XmlRoot(ElementName = "PressurePad")]
    public class PressurePad
    {
        [XmlElement(ElementName = "DataFileName")]
        public string DataFileName { get; set; }

        [XmlElement(ElementName = "LayoutDeviceId")]
        public string LayoutDeviceId { get; set; }

        [XmlElement(ElementName = "PressurePadId")]
        public string PressurePadId { get; set; }
    }

    [XmlRoot(ElementName = "PressurePads")]
    public class PressurePads
    {
        [XmlElement(ElementName = "PressurePad")]
        public List<PressurePad> PressurePad { get; set; }
    }

    [XmlRoot(ElementName = "Club")]
    public class Club
    {
        [XmlElement(ElementName = "Type")]
        public ClubTypeEnum Type { get; set; }

        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// LandingFlatImpact, LandingLastMeasured and LandingTotal share one layout but stay separate
    /// types so each maps to its own element name.
    /// </summary>
    [XmlRoot(ElementName = "LandingFlatImpact")]
    public class LandingFlatImpact
    {
        [XmlElement(ElementName = "Carry")]
        public double? Carry { get; set; }

        [XmlElement(ElementName = "HorizontalAngle")]
        public double? HorizontalAngle { get; set; }

        [XmlElement(ElementName = "Side")]
        public double? Side { get; set; }

        [XmlElement(ElementName = "Speed")]
        public double? Speed { get; set; }

        [XmlElement(ElementName = "Time")]
        public double? Time { get; set; }

        /// <summary>
        /// Valid is non-nullable and always written; a missing element reads back as false.
        /// </summary>
        [XmlElement(ElementName = "Valid")]
        public bool Valid { get; set; }

        [XmlElement(ElementName = "VerticalAngle")]
        public double? VerticalAngle { get; set; }
    }

    [XmlRoot(ElementName = "LandingLastMeasured")]
    public class LandingLastMeasured
    {
        [XmlElement(ElementName = "Carry")]
        public double? Carry { get; set; }

        [XmlElement(ElementName = "HorizontalAngle")]
        public double? HorizontalAngle { get; set; }

        [XmlElement(ElementName = "Side")]
        public double? Side { get; set; }

        [XmlElement(ElementName = "Speed")]
        public double? Speed { get; set; }

        [XmlElement(ElementName = "Time")]
        public double? Time { get; set; }

        [XmlElement(ElementName = "Valid")]
        public bool Valid { get; set; }

        [XmlElement(ElementName = "VerticalAngle")]
        public double? VerticalAngle { get; set; }
    }

    [XmlRoot(ElementName = "LandingTotal")]
    public class LandingTotal
    {
        [XmlElement(ElementName = "Carry")]
        public double? Carry { get; set; }

        [XmlElement(ElementName = "HorizontalAngle")]
        public double? HorizontalAngle { get; set; }

        [XmlElement(ElementName = "Side")]
        public double? Side { get; set; }

        [XmlElement(ElementName = "Speed")]
        public double? Speed { get; set; }

        [XmlElement(ElementName = "Time")]
        public double? Time { get; set; }

        [XmlElement(ElementName = "Valid")]
        public bool Valid { get; set; }

        [XmlElement(ElementName = "VerticalAngle")]
        public double? VerticalAngle { get; set; }
    }

    [XmlRoot(ElementName = "LaunchData")]
    public class LaunchData
    {
        [XmlElement(ElementName = "AttackAngle")]
        public double? AttackAngle { get; set; }

        [XmlElement(ElementName = "SwingPlaneHorizontal")]
        public double? SwingPlaneHorizontal { get; set; }

        [XmlElement(ElementName = "SwingPlaneVertical")]
        public double? SwingPlaneVertical { get; set; }

        [XmlElement(ElementName = "BackSpinMagnitude")]
        public double? BackSpinMagnitude { get; set; }

        [XmlElement(ElementName = "BallHorizontalAngle")]
        public double? BallHorizontalAngle { get; set; }

        [XmlElement(ElementName = "BallSpeed")]
        public double? BallSpeed { get; set; }

        [XmlElement(ElementName = "BallVerticalAngle")]
        public double? BallVerticalAngle { get; set; }

        [XmlElement(ElementName = "ClubPath")]
        public double? ClubPath { get; set; }

        [XmlElement(ElementName = "ClubSpeed")]
        public double? ClubSpeed { get; set; }

        [XmlElement(ElementName = "SideSpinMagnitude")]
        public double? SideSpinMagnitude { get; set; }

        [XmlElement(ElementName = "DCOR")]
        public double? DCOR { get; set; }

        [XmlElement(ElementName = "DynamicLoft")]
        public double? DynamicLoft { get; set; }

        [XmlElement(ElementName = "FaceAngle")]
        public double? FaceAngle { get; set; }

        [XmlElement(ElementName = "ImpactElevation")]
        public double? ImpactElevation { get; set; }

        [XmlElement(ElementName = "SmashFactor")]
        public double? SmashFactor { get; set; }

        [XmlElement(ElementName = "SpinAxisHorizontal")]
        public double? SpinAxisHorizontal { get; set; }

        [XmlElement(ElementName = "SpinAxisVertical")]
        public double? SpinAxisVertical { get; set; }

        [XmlElement(ElementName = "SpinRate")]
        public double? SpinRate { get; set; }
    }

    /// <summary>
    /// The spelling "LaunchMonitordata" is part of the file format; renaming the element breaks
    /// reading files already exported.
    /// </summary>
    [XmlRoot(ElementName = "LaunchMonitordata")]
    public class LaunchMonitordata
    {
        /// <summary>
        /// Enum values are written by name, so renaming a member of this enum breaks reading
        /// existing files.
        /// </summary>
        [XmlElement(ElementName = "LaunchMonitorType")]
        public MelraLin.DomainModel.Collect.LaunchMonitor.LaunchMonitorTypeEnum LaunchMonitorType { get; set; }

        [XmlElement(ElementName = "BallTrajectoryFilePath")]
        public string BallTrajectoryFilePath { get; set; }

        [XmlElement(ElementName = "ClubTrajectoryFilePath")]
        public string ClubTrajectoryFilePath { get; set; }

        [XmlElement(ElementName = "LandingFlatImpact")]
        public LandingFlatImpact LandingFlatImpact { get; set; }

        [XmlElement(ElementName = "LandingLastMeasured")]
        public LandingLastMeasured LandingLastMeasured { get; set; }

        [XmlElement(ElementName = "LandingTotal")]
        public LandingTotal LandingTotal { get; set; }

        [XmlElement(ElementName = "LaunchData")]
        public LaunchData LaunchData { get; set; }
    }

    [XmlRoot(ElementName = "VideoClips")]
    public class VideoClips
    {
        /// <summary>
        /// Clip is resolved from outside this namespace since no v15 Clip type is declared here.
        /// </summary>
        [XmlElement(ElementName = "Clip")]
        public List<Clip> Clip { get; set; }
    }

    [XmlRoot(ElementName = "SensorPlate")]
    public class SensorPlate
    {
        [XmlElement(ElementName = "Version")]
        public int Version { get; set; }

        [XmlElement(ElementName = "Gap")]
        public double? Gap { get; set; }

        [XmlElement(ElementName = "DeviceLayoutId")]
        public Guid? DeviceLayoutId { get; set; }
    }

    /// <summary>
    /// Container for all recorded device data of a take.
    /// </summary>
    [XmlRoot(ElementName = "Data")]
    public class Data
    {
        /// <summary>
        /// The element keeps the older name "MotionPlateVersion" while the property is named
        /// SensorPlateVersion, so files from the older format still map onto it.
        /// </summary>
        [XmlElement(ElementName = "MotionPlateVersion")]
        public int SensorPlateVersion { get; set; }

        [XmlElement(ElementName = "SensorPlate")]
        public SensorPlate SensorPlate { get; set; }

        [XmlElement(ElementName = "ForcePlates")]
        public ForcePlates ForcePlates { get; set; }

        [XmlElement(ElementName = "Bookmarks")]
        public Bookmarks Bookmarks { get; set; }

        [XmlElement(ElementName = "PressurePads")]
        public PressurePads PressurePads { get; set; }

        [XmlElement(ElementName = "LaunchMonitordata")]
        public LaunchMonitordata LaunchMonitordata { get; set; }

        [XmlElement(ElementName = "VideoClips")]
        public VideoClips VideoClips { get; set; }
    }

    [XmlRoot(ElementName = "Owner")]
    public class Owner
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "Email")]
        public string Email { get; set; }
    }

	/// <summary>
	/// Stat has no XmlRoot because it is only ever written as a child of Stats.
	/// </summary>
	public class Stat {
		[XmlElement(ElementName="Indicator")]
		public IndicatorTypeEnum? Indicator { get; set; }

		[XmlElement(ElementName="Value")]
		public int? Value { get; set; }
	}

	[XmlRoot(ElementName="Stats")]
	public class Stats {
		[XmlElement(ElementName="Stat")]
		public List<Stat> Stat { get; set; }
	}
    
    /// <summary>
    /// Player details and body data. FootLengthMm is non-nullable and reads back as 0 when absent,
    /// while the centre of mass axes stay null.
    /// </summary>
    [XmlRoot(ElementName = "StudentData")]
    public class StudentData
    {
        [XmlElement(ElementName = "Firstname")]
        public string Firstname { get; set; }

        [XmlElement(ElementName = "Lastname")]
        public string Lastname { get; set; }

        [XmlElement(ElementName = "Address")]
        public string Address { get; set; }

        [XmlElement(ElementName = "Phone")]
        public string Phone { get; set; }

        [XmlElement(ElementName = "Email")]
        public string Email { get; set; }

        [XmlElement(ElementName = "Handicap")]
        public string Handicap { get; set; }

        [XmlElement(ElementName = "Links")]
        public bool Links { get; set; }

        [XmlElement(ElementName = "FootLengthMm")]
        public int FootLengthMm { get; set; }

        [XmlElement(ElementName = "CenterOfMassXMm")]
        public int? CenterOfMassXMm { get; set; }

        [XmlElement(ElementName = "CenterOfMassYMm")]
        public int? CenterOfMassYMm { get; set; }

        [XmlElement(ElementName = "CenterOfMassZMm")]
        public int? CenterOfMassZMm { get; set; }
    }
#endif
    
    /// <summary>
    /// Uses public fields rather than properties; XmlSerializer handles both the same way, so the
    /// element names here still define the format.
    /// </summary>
    [XmlRoot(ElementName = "DataVisualsCalibrationHistory")]
    public class DataVisualsCalibrationHistory
    {
        [XmlElement(ElementName = "Calibration")]
        public string Calibration;

        /// <summary>
        /// Nullable so a history entry without a timestamp is written without a CreatedAt element.
        /// </summary>
        [XmlElement(ElementName = "CreatedAt")]
        public DateTime? CreatedAt;
    }

    [XmlRoot(ElementName = "DataVisualsCalibrationHistories")]
    public class DataVisualsCalibrationHistories
    {
        [XmlElement(ElementName = "DataVisualsCalibrationHistory")]
        public List<DataVisualsCalibrationHistory> DataVisualsCalibrationHistory { get; set; }
    }
    
    /// <summary>
    /// Root of an exported take in this format version. Element names, not property names, define
    /// the file format, so only the ElementName values must stay stable.
    /// </summary>
    [XmlRoot(ElementName = "Take")]
    public class Take
    {
        [XmlElement(ElementName = "Comment")]
        public string Comment { get; set; }

        [XmlElement(ElementName = "SportID")]
        public SportEnum SportID { get; set; }

        /// <summary>
        /// OnlineID and Id are non-nullable ints; an absent element reads back as 0.
        /// </summary>
        [XmlElement(ElementName = "OnlineID")]
        public int OnlineID { get; set; }

        [XmlElement(ElementName = "Club")]
        public Club Club { get; set; }

        [XmlElement(ElementName = "Session")]
        public Session Session { get; set; }
        
        /// <summary>
        /// Body data appears both here and directly on Take (centre of mass, foot length); the two
        /// are separate elements and are not kept in sync by this type.
        /// </summary>
        [XmlElement(ElementName = "StudentData")]
        public StudentData StudentData { get; set; }

        [XmlElement(ElementName = "Data")]
        public Data Data { get; set; }

        [XmlElement(ElementName = "Id")]
        public int Id { get; set; }

        [XmlElement(ElementName = "Rating")]
        public RatingEnum Rating { get; set; }

        /// <summary>
        /// Element "Date" holds DateTime ticks, matching the DateTicks property name rather than
        /// the element name.
        /// </summary>
        [XmlElement(ElementName = "Date")]
        public long DateTicks { get; set; }

        [XmlElement(ElementName = "CenterOfMassXMm")]
        public int? CenterOfMassXMm { get; set; }

        [XmlElement(ElementName = "CenterOfMassYMm")]
        public int? CenterOfMassYMm { get; set; }

        [XmlElement(ElementName = "CenterOfMassZMm")]
        public int? CenterOfMassZMm { get; set; }

        [XmlElement(ElementName = "FootLengthMm")]
        public int FootLengthMm { get; set; }
        
        /// <summary>
        /// Weight in kilograms as the element name states; the property name drops the unit.
        /// </summary>
        [XmlElement(ElementName = "UserWeightKg")]
        public double? UserWeight { get; set; }

        /// <summary>
        /// Written as a plain int, so a file without this element reads back as 0.
        /// </summary>
        [XmlElement(ElementName = "ExporterVersion")]
        public int ExporterVersion { get; set; }

        [XmlElement(ElementName = "RecordApplicationVersion")]
        public string RecordApplicationVersion { get; set; }

        [XmlElement(ElementName = "ExportApplicationVersion")]
        public string ExportApplicationVersion { get; set; }

        [XmlElement(ElementName = "Activity")]
        public ActivityEnum Activity { get; set; }

        [XmlElement(ElementName = "ActivityOrder")]
        public int? ActivityOrder { get; set; }

        [XmlElement(ElementName = "MovementVariation")]
        public MovementVariationEnum? MovementVariation { get; set; }

        /// <summary>
        /// Durations stored as TimeSpan ticks; null means the element was not written.
        /// </summary>
        [XmlElement(ElementName = "BeforeTriggerDuration")]
        public long? BeforeTriggerDurationTicks { get; set; }

        [XmlElement(ElementName = "AfterTriggerDuration")]
        public long? AfterTriggerDurationTicks { get; set; }

        [XmlElement(ElementName = "Owner")]
        public Owner Owner { get; set; }

        [XmlElement(ElementName = "Stats")]
        public Stats Stats { get; set; }

        /// <summary>
        /// Enum written by name; a missing element reads back as the enum's zero value.
        /// </summary>
        [XmlElement(ElementName="Source")]
		public TakeSourceEnum Source { get; set; }
        
        [XmlElement(ElementName = "DataVisualsCalibrationHistories")]
        public DataVisualsCalibrationHistories DataVisualsCalibrationHistories { get; set; }

        [XmlElement(ElementName = "ShaftFitting")]
        public ShaftFitting ShaftFitting { get; set; }
        }
}
