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
    }
}
