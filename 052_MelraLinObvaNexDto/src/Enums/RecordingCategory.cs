namespace MelraLin.ObvaNex.Dto.Enums
{
    /// <summary>
    /// Each hundred block is one group, and the round value stands for the group itself.
    /// </summary>
    public enum RecordingCategory
    {
        None = 0,

        Other = 1,

        // Sports
        Sports = 100,
        SportsPracticeEvent = 101,
        SportsPracticeMatch = 102,
        SportsCompetitionEvent = 103,
        SportsCompetitionMatch = 104,

        // Educational
        Educational = 200,
        EducationalLesson = 201,
        EducationalDrill = 202,

        // Entertainment
        Entertainment = 300,

        // Advertising
        Advertising = 400,

        // Names the recording dialogs of TelnoRen.ViewModel (021/071 ObvaNexInboxMessageVM,
        // ObvaNexInboxVM, ObvaNexExplorerVM, ObvaNexRecordingVM) use. Aliases where the same category
        // is above (the inbox shows Event/Match as "Practice Event"/"Practice Match").
        Undefined = None,
        Event = SportsPracticeEvent,
        Match = SportsPracticeMatch,
        Lesson = EducationalLesson,
        Drill = EducationalDrill,

        // Golf recording kinds with no group above: new values of their own.
        Swing = 1000,
        Session = 1001,
        Practice = 1002,
        Impact = 1003,
        SwingDrillYou = 1004,
        SwingDrillInstructor = 1005,
        PuttingDrill = 1006,
        VIDEO_SWING = Swing,
    }
}
