/*
 * Defines the XML shape of an exported take as plain classes that XmlSerializer maps to elements.
 * Take is the outer element: it carries the take's metadata and nests Session, StudentData, Club
 * and Data. Data in turn groups the recorded channels: force plate, stance, launch monitor,
 * bookmarks and video clips. Most channels hold only a file path, while the launch monitor block
 * carries its measured values inline. The classes hold no logic and no shared state, so callers
 * build or read the tree through the public setters alone.
 */
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.DomainModel.Core;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelraLin.Take.Export.Dto.v12
{
    /// <summary>
    /// XmlRoot only takes effect when a class is serialized as the document root; nested inside
    /// Take, the element name comes from the XmlElement attribute on the parent property.
    /// </summary>
    [XmlRoot(ElementName = "Data")]
    public class Data
    {

       

        /// <summary>
        /// XmlSerializer always writes MotionPlateVersion, because an int cannot be null. Any of
        /// the reference-typed children below that is null is left out of the output entirely.
        /// </summary>
        [XmlElement(ElementName = "MotionPlateVersion")]
        public int MotionPlateVersion { get; set; }
        [XmlElement(ElementName = "ForcePlateData")]
        public ForcePlateData ForcePlateData { get; set; }
        [XmlElement(ElementName = "Bookmarks")]
        public Bookmarks Bookmarks { get; set; }
        [XmlElement(ElementName = "StanceData")]
        public StanceData StanceData { get; set; }
        [XmlElement(ElementName = "LaunchMonitordata")]
        public LaunchMonitordata LaunchMonitordata { get; set; }
        [XmlElement(ElementName = "VideoClips")]
        public VideoClips VideoClips { get; set; }
    }

    /// <summary>
    /// Holds only a path to the force plate recording; the samples themselves are not part of this
    /// XML.
    /// </summary>
    [XmlRoot(ElementName = "ForcePlateData")]
    public class ForcePlateData
    {
        [XmlElement(ElementName = "ForcePlateDataPath")]
        public string ForcePlateDataPath { get; set; }
    }

    /// <summary>
    /// Every measurement here is a nullable double. When a value is null, XmlSerializer still
    /// writes its element, marked with xsi:nil="true", and reading such an element back yields
    /// null. A missing measurement therefore stays distinct from 0.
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
        /// Valid is a plain bool, so it is always written, and it reads back as false when the
        /// element is absent.
        /// </summary>
        [XmlElement(ElementName = "Valid")]
        public bool Valid { get; set; }
        [XmlElement(ElementName = "VerticalAngle")]
        public double? VerticalAngle { get; set; }
    }

    /// <summary>
    /// Has the same members and element names as LandingFlatImpact. It stays a separate type, so
    /// the XML holds it under its own LandingLastMeasured element.
    /// </summary>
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

    /// <summary>
    /// Holds the launch monitor's impact measurements inline as nullable doubles, which follow the
    /// same nil rule as the landing classes. No units or ranges are enforced here, so any value
    /// round-trips unchanged.
    /// </summary>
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
    /// Element names are matched case-sensitively on deserialization, so "LaunchMonitordata" must
    /// keep exactly this spelling for exported files to read back.
    /// </summary>
    [XmlRoot(ElementName = "LaunchMonitordata")]
    public class LaunchMonitordata
    {
        /// <summary>
        /// XmlSerializer writes an enum as its member name, not its number. A renamed enum member
        /// therefore stops older exports from deserializing.
        /// </summary>
        [XmlElement(ElementName = "LaunchMonitorType")]
        public LaunchMonitorTypeEnum LaunchMonitorType { get; set; }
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

    /// <summary>
    /// The session date is stored as a raw long under the element DateTicks, with no conversion in
    /// this class.
    /// </summary>
    [XmlRoot(ElementName = "Session")]
    public class Session
    {
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }
        [XmlElement(ElementName = "DateTicks")]
        public long DateTicks { get; set; }
    }

    [XmlRoot(ElementName = "StanceData")]
    public class StanceData
    {
        [XmlElement(ElementName = "StanceDataFilePath")]
        public string StanceDataFilePath { get; set; }
    }

    /// <summary>
    /// All personal details are strings, so the class itself applies no format checks. A BirthYear
    /// or Handicap value round-trips as whatever text was stored.
    /// </summary>
    [XmlRoot(ElementName = "StudentData")]
    public class StudentData
    {
        [XmlElement(ElementName = "Firstname")]
        public string Firstname { get; set; }
        [XmlElement(ElementName = "Lastname")]
        public string Lastname { get; set; }
        [XmlElement(ElementName = "BirthYear")]
        public string BirthYear { get; set; }
        [XmlElement(ElementName = "Address")]
        public string Address { get; set; }
        [XmlElement(ElementName = "Phone")]
        public string Phone { get; set; }
        [XmlElement(ElementName = "Email")]
        public string Email { get; set; }
        [XmlElement(ElementName = "Handicap")]
        public string Handicap { get; set; }
        [XmlElement(ElementName = "Info")]
        public string Info { get; set; }
        [XmlElement(ElementName = "Links")]
        public bool Links { get; set; }
    }

    /// <summary>
    /// Declares the document root. Serializing a Take produces a &lt;Take&gt; element that wraps
    /// every other class in this namespace.
    /// </summary>
    [XmlRoot(ElementName = "Take")]
    public class Take
    {
        [XmlElement(ElementName = "Comment")]
        public string Comment { get; set; }
        /// <summary>
        /// Written by enum member name, in the same way as LaunchMonitorType.
        /// </summary>
        [XmlElement(ElementName = "SportID")]
        public SportEnum SportID { get; set; }
        [XmlElement(ElementName = "OnlineID")]
        public int OnlineID { get; set; }
        [XmlElement(ElementName = "Club")]
        public Club Club { get; set; }
        [XmlElement(ElementName = "Session")]
        public Session Session { get; set; }
        [XmlElement(ElementName = "StudentData")]
        public StudentData StudentData { get; set; }
        [XmlElement(ElementName = "Data")]
        public Data Data { get; set; }
        [XmlElement(ElementName = "Id")]
        public int Id { get; set; }
        [XmlElement(ElementName = "Rating")]
        public RatingEnum Rating { get; set; }
        /// <summary>
        /// The property is named DateTicks, but its XML element is named Date. Renaming either side
        /// separately would break reading of existing exports.
        /// </summary>
        [XmlElement(ElementName = "Date")]
        public long DateTicks { get; set; }
        /// <summary>
        /// Written as a plain int alongside the take's other metadata; nothing in these classes
        /// reads or checks its value.
        /// </summary>
        [XmlElement(ElementName = "ExporterVersion")]
        public int ExporterVersion { get; set; }
    }

    [XmlRoot(ElementName = "VideoClips")]
    public class VideoClips
    {
        /// <summary>
        /// With XmlElement on a List, each item is written as a repeated &lt;Clip&gt; element
        /// directly inside &lt;VideoClips&gt;, with no extra wrapper. A null list writes no Clip
        /// elements, and an empty list writes an empty &lt;VideoClips/&gt;.
        /// </summary>
        [XmlElement(ElementName = "Clip")]
        public List<Clip> Clip { get; set; }
    }

}
