/*
 * Creates the Lesson table, with LessonID as primary key plus text, date, flag and ID columns,
 * through one plain SQL statement given to the base step.
 */
using MotionCatalyst.Logging;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo32 : MigrationSimpleStep
{
    private const string SQL = @"
CREATE TABLE Lesson(LessonID integer not null, Comment TEXT, Title TEXT, CreationDate DATETIME, Favorite INTEGER, VideoFilename TEXT, ThumbnailFilename TEXT, OnlineID INTEGER, InstructorID INTEGER, primary key (LessonID))";

    public MigrationStepTo32(NativeDB db) : base(db, 31, SQL)
    {
    }
}
