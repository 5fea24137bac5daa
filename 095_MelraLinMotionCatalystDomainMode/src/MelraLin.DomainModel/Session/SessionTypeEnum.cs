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
    Other
}
