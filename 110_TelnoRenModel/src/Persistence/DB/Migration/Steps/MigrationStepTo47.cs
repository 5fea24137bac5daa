/*
 * Clears personal fields in Student and Instructor, as the step from version 46.
 */
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps;

/// <summary>
/// Remove personal info.
/// </summary>
internal sealed class MigrationStepTo47 : MigrationStepBase
{
    private const string SQL =
        @"UPDATE Student SET Info=NULL;
UPDATE Instructor SET Email=NULL, LastName=NULL, PhoneNumber=NULL;";

    public MigrationStepTo47(NativeDB db) : base( db, 46 )
    {
    }

    protected override void MigrationScript()
    {
        DB.ExecuteNonQuery( SQL );
        // The Facility cleanup runs only where Instructor has a Facility column, since updating a
        // missing column would fail the step.
        if( DB.CheckIfColumnExists( "Instructor", "Facility", null ) )
        {
            DB.ExecuteNonQuery( "UPDATE Instructor SET Facility = NULL;DROP TABLE Facility;" );
        }
    }
}
