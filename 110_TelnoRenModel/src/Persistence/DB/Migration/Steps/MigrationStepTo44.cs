using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps;

/// <summary>
///  Migrate the 43 database to 44 database. To add foot lengths.
/// </summary>
internal sealed class MigrationStepTo44 : MigrationSimpleStep
{
    public MigrationStepTo44( NativeDB db ) : base( db, 43, SQL )
    {
    }

    /// <summary>
    /// NOT NULL needs a default for SQLite to add the column to existing rows; existing students
    /// get 0.
    /// </summary>
    private const string SQL = "Alter TABLE Student ADD FootLengthMm INT NOT NULL Default 0";
}
