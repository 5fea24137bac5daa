/*
 * Rebuilds ForceData and PressureData so each has its own integer primary key, ForceDataId or
 * PressureDataId, instead of HardwareDataID. Dropping the old tables also removes their unique
 * HardwareDataID indexes.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

public sealed class MigrationStepTo43(NativeDB db) : MigrationStepBase(db, 42)
{
    private readonly string _sqlAlterForceDataTable = AlterDataTable("Force");
    private readonly string _sqlAlterPressureDataTable = AlterDataTable("Pressure");

    /// <summary>
    /// For 'Force', rows are copied into temp_ForceData and that table is renamed to ForceData. The
    /// new ID column isn't copied, so each row receives a fresh ID, while FilePath and
    /// HardwareDataID are kept.
    /// </summary>
    private static string AlterDataTable(string name)
    {
        return $"""

                CREATE TABLE temp_{name}Data({name}DataId integer not null, FilePath text, HardwareDataID integer, primary key({name}DataId));
                INSERT INTO temp_{name}Data(FilePath, HardwareDataID) SELECT FilePath, HardwareDataID FROM {name}Data;
                DROP TABLE {name}Data;
                ALTER TABLE temp_{name}Data RENAME TO {name}Data;

                """;
    }

    protected override void MigrationScript()
    {
        Log.Model.Debug("Altering the ForceData table...");
        DB.Connection.Execute(_sqlAlterForceDataTable);
        Log.Model.Debug("Altering the ForceData table... DONE");

        Log.Model.Debug("Altering the PressureData table...");
        DB.Connection.Execute(_sqlAlterPressureDataTable);
        Log.Model.Debug("Altering the PressureData table... DONE");
    }
}
