/*
 * Rebuilds ForceData and PressureData, as the step from version 42, so that each gets its own
 * integer key and HardwareDataID becomes an ordinary column.
 */
using Dapper;

using MotionCatalyst.Logging;

using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps;

/// <summary>
/// Migrate the schema for ForceData and PressureData tables from version 42 to 43
/// </summary>
public sealed class MigrationStepTo43 : MigrationStepBase
{
    private readonly string _sqlAlterForceDataTable    = AlterDataTable( "Force" );
    private readonly string _sqlAlterPressureDataTable = AlterDataTable( "Pressure" );

    public MigrationStepTo43(NativeDB db) : base( db, 42 )
    {
    }

    protected override void MigrationScript()
    {
        Log.Model.Debug( "Altering the ForceData table..." );
        DB.Connection.Execute( _sqlAlterForceDataTable );
        Log.Model.Debug( "Altering the ForceData table... DONE" );

        Log.Model.Debug( "Altering the PressureData table..." );
        DB.Connection.Execute( _sqlAlterPressureDataTable );
        Log.Model.Debug( "Altering the PressureData table... DONE" );
    }

    /// <summary>
    /// For 'Force' this creates temp_ForceData keyed by ForceDataId, copies FilePath and
    /// HardwareDataID, drops ForceData and renames the copy. The insert omits the key, so the
    /// database assigns new IDs, and the old unique index on HardwareDataID goes with the dropped
    /// table.
    /// </summary>
    private static string AlterDataTable(string name) => $@"
CREATE TABLE temp_{name}Data({name}DataId integer not null, FilePath text, HardwareDataID integer, primary key({name}DataId));
INSERT INTO temp_{name}Data(FilePath, HardwareDataID) SELECT FilePath, HardwareDataID FROM {name}Data;
DROP TABLE {name}Data;
ALTER TABLE temp_{name}Data RENAME TO {name}Data;
";
}
