/*
 * Holds the integer export version for takes and fixed string names for the parts of an exported
 * take, including the file name data.xml. The string value, not the identifier, is the text that
 * ends up in use. Changing a value changes every place that uses it, while renaming a constant
 * changes nothing outside the code. Most values copy their identifier exactly; the exceptions are
 * noted at their lines.
 */
namespace TelnoRen.Model.Persistence.Export;

public static class TakeConstants
{
    /// <summary>
    /// Integer version of the take export format, 16 here; any code that writes or checks export
    /// versions through this constant sees a change made here.
    /// </summary>
    public const int CurrentTakeExportVersion = 16;

    #region StanceData

    public const string StanceData = "StanceData";
    /// <summary>
    /// The text equals the identifier; StanceData and this key are separate strings and are never
    /// interchangeable.
    /// </summary>
    public const string StanceDataFilePath = "StanceDataFilePath";

    #endregion

    #region ForcePlateData

    public const string ForcePlateData = "ForcePlateData";
    public const string ForcePlate = "ForcePlate";
    public const string ForcePlates = "ForcePlates";

    #endregion

    #region SensorPlate

    public const string SensorPlate = "SensorPlate";
    /// <summary>
    /// The stored text is only Version, with no sensor plate prefix, so any other use of the plain
    /// text Version produces an identical key.
    /// </summary>
    public const string SensorPlateVersion = "Version";

    #endregion

    #region PressurePads

    public const string PressurePads = "PressurePads";
    /// <summary>
    /// The text is DataFileName; DataFilename further down holds the identical string, so both
    /// constants yield the same key.
    /// </summary>
    public const string DataFileName = "DataFileName";

    #endregion

    public const string Id = "Id";
    public const string PressurePad = "PressurePad";
    public const string Take = "Take";
    public const string Data = "Data";
    public const string DataXml = "data.xml";
    /// <summary>
    /// Three distinct version keys, each text equal to its identifier, so none of them collide.
    /// </summary>
    public const string ExporterVersion = "ExporterVersion";
    public const string ExportApplicationVersion = "ExportApplicationVersion";
    public const string RecordApplicationVersion = "RecordApplicationVersion";

    /// <summary>
    /// The two name pieces, Default and Student, together form the two-part name Default Student.
    /// </summary>
    public const string DefaultStudentNameFirstName = "Default";
    public const string DefaultStudentNameLastName = "Student";

    public const string Row = "Row";
    public const string MotionPlateVersion = "MotionPlateVersion";

    public const string Session = "Session";
    public const string StudentData = "StudentData";
    public const string Imported = "Imported";

    public const string Name = "Name";
    public const string DateTicks = "DateTicks";

    public const string Bookmarks = "Bookmarks";
    public const string Bookmark = "Bookmark";
    public const string TypeID = "TypeID";
    public const string TimeTicks = "TimeTicks";
    public const string IsDefault = "IsDefault";
    public const string InnerXml = "InnerXml";

    public const string Club = "Club";
    public const string Type = "Type";
    public const string Comment = "Comment";
    public const string Date = "Date";
    public const string PhaseInfo = "PhaseInfo";
    public const string Rating = "Rating";
    /// <summary>
    /// Rating texts spell the star count as words, from OneStar to ThreeStars; this class has no
    /// text for zero stars.
    /// </summary>
    public const string OneStar = "OneStar";
    public const string TwoStars = "TwoStars";
    public const string ThreeStars = "ThreeStars";

    public const string VideoClips = "VideoClips";
    public const string Clip = "Clip";
    public const string MotionCapture = "MotionCapture";
    public const string OriginalSourceType = "OriginalSourceType";
    /// <summary>
    /// Source type texts match their identifiers exactly, including the mixed casing of
    /// ProsilicaGigE and IDSUEye.
    /// </summary>
    public const string GigE = "GigE";
    public const string ProsilicaGigE = "ProsilicaGigE";
    public const string DirectShow = "DirectShow";
    public const string File = "File";
    public const string DV = "DV";
    public const string PointGrey = "PointGrey";
    public const string IDSUEye = "IDSUEye";
    public const string Angle = "Angle";
    public const string Flip = "Flip";
    public const string Mirror = "Mirror";
    public const string Rotation = "Rotation";
    public const string VideoFilename = "VideoFilename";
    /// <summary>
    /// Despite the lower-case n in the identifier, the text is DataFileName, identical to the
    /// DataFileName constant above. Keys written through either constant cannot be told apart.
    /// </summary>
    public const string DataFilename = "DataFileName";
    public const string ThumbnailFilename = "ThumbnailFilename";
    /// <summary>
    /// The only text here that is entirely lower case, none rather than None, so a case-sensitive
    /// comparison with None does not match.
    /// </summary>
    public const string None = "none";

    public const string Channels = "Channels";
    public const string Channel = "Channel";
    public const string DataInfo = "DataInfo";
    public const string Time = "Time";
    public const string Unit = "Unit";
    public const string Value = "Value";
    public const string Phase = "Phase";
    public const string Start = "Start";
    public const string End = "End";
    public const string StanceSample = "StanceSample";
    public const string CellSpacing = "CellSpacing";
    public const string TimeStamp = "TimeStamp";

    public const string Firstname = "Firstname";
    public const string Lastname = "Lastname";
    public const string BirthYear = "BirthYear";
    public const string Address = "Address";
    public const string Address2 = "Address2";
    public const string Address3 = "Address3";
    public const string Email = "Email";
    public const string Phone = "Phone";
    public const string Handicap = "Handicap";
    public const string Info = "Info";
    public const string Links = "Links";
    /// <summary>
    /// The text True with a capital T, matching what bool.ToString() returns for true in .NET.
    /// </summary>
    public const string True = "True";

    public const string BallTrajectoryFilePath = "BallTrajectoryFilePath";
    public const string ClubTrajectoryFilePath = "ClubTrajectoryFilePath";
    public const string TrajectoryData = "TrajectoryData";

    public const string Point = "Point";
    /// <summary>
    /// Single-letter coordinate key texts for X, Y and Z.
    /// </summary>
    public const string X = "X";
    public const string Y = "Y";
    public const string Z = "Z";

    public const string ClubTrajectoryData = "ClubTrajectoryData";
    public const string Speed = "Speed";
    public const string Offset = "Offset";

    public const string ForcePlateDataPath = "ForcePlateDataPath";

    /// <summary>
    /// The text keeps the lower-case d of its identifier, so it differs in case from the spelling
    /// LaunchMonitorData.
    /// </summary>
    public const string LaunchMonitordata = "LaunchMonitordata";
    public const string OnlineID = "OnlineID";
    public const string SportID = "SportID";
    public const string LaunchMonitorType = "LaunchMonitorType";
    public const string ForeSight = "ForeSight";
    public const string LandingFlatImpact = "LandingFlatImpact";
    public const string Carry = "Carry";
    public const string HorizontalAngle = "HorizontalAngle";
    public const string Side = "Side";
    public const string Valid = "Valid";
    public const string VerticalAngle = "VerticalAngle";
    public const string LandingLastMeasured = "LandingLastMeasured";
    public const string LandingTotal = "LandingTotal";
    public const string LaunchData = "LaunchData";
    public const string AttackAngle = "AttackAngle";
    public const string BallHorizontalAngle = "BallHorizontalAngle";
    public const string BallSpeed = "BallSpeed";
    public const string BallVerticalAngle = "BallVerticalAngle";
    public const string ClubPath = "ClubPath";
    public const string ClubSpeed = "ClubSpeed";
    public const string DynamicLoft = "DynamicLoft";
    public const string FaceAngle = "FaceAngle";
    public const string SmashFactor = "SmashFactor";
    public const string SpinAxisHorizontal = "SpinAxisHorizontal";
    public const string SpinAxisVertical = "SpinAxisVertical";
    public const string SpinRate = "SpinRate";
    public const string SwingPlaneHorizontal = "SwingPlaneHorizontal";
    public const string SwingPlaneVertical = "SwingPlaneVertical";
    public const string SideSpinMagnitude = "SideSpinMagnitude";
    public const string BackSpinMagnitude = "BackSpinMagnitude";
    /// <summary>
    /// All-capital text DCOR, exactly as the identifier.
    /// </summary>
    public const string DCOR = "DCOR";
    public const string ImpactElevation = "ImpactElevation";
}
