using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps;

/// <summary>
///  Migrate the 38 database to 39 database. To add OnlineID.
/// </summary>
internal class MigrationStepTo39 : MigrationSimpleStep
{
    /// <summary>
    /// Applies only to version 38; existing takes get OnlineID 0 from the column default.
    /// </summary>
    public MigrationStepTo39( NativeDB db ) : base( db, 38, SQL )
    {
    }

    private const string SQL = "Alter TABLE Take ADD OnlineID INTEGER Default 0";
}
