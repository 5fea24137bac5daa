namespace MelraLin.DomainModel.Session;

/// <summary>
/// The kind of a session.
/// </summary>
public enum SessionTypeEnum
{
    None = 0,
    Student,
    Group,

    // Further session kinds callers name.
    PERSISTENT,
    Analysis,
    Test,
    StudentOnlyProgramMode,
    StudentGroupProgramMode,
    StudentGroupFreeMode,
    StudentOnlyFreeMode,
    GeneralSession,
    BodyHAndBFilm,
    AnalysisOneGolfer,
    AnalysisGroupCapture,
    DrillGroupCapture,
    DrillOneGolfer,
    Solo,
    RangeOfMotion,
    PractiSense,
    Rapsodo,
    Swing,
    Put,
    Model,
    Validation,
    ClassRosterGroup,
    ClassRoster,
    AthleteSelection,
    StudentGroupCreation,
    SessionOnStudent,
    SingleSessionOnGroup,
    GroupSession,
    Other,

    // 110 Entities/Takes/TakeExtensions: fitting sessions (scanned or fitting) and a session
    // created for a take whose own session is unknown. ToString may print an alias.
    Scanned = Other + 1,
    Fitting,
    // 077 Online/TelnoRenOnlineDownloadTakeTask: the session a downloaded recording is filed in.
    Instruction,
    Unknown = None
}
