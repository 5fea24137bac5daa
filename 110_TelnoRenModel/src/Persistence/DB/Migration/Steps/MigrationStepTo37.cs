using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps;

/// <summary>
///  Migrate the 36 database to 37 database. To add SportID.
/// </summary>
internal class MigrationStepTo37 : MigrationSimpleStep
{
    /// <summary>
    /// Passing 36 ties this step to databases at version 36; existing takes get SportID 1 through
    /// the column default.
    /// </summary>
    public MigrationStepTo37( NativeDB db ) : base( db, 36, SQL )
    {
    }

    /// <summary>
    /// SQLite fills the default into every existing Take row, so no separate update is needed.
    /// </summary>
    private const string SQL = "Alter TABLE Take ADD SportID INTEGER Default 1";
}
