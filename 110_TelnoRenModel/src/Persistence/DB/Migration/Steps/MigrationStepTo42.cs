/*
 * Moves the pressure and force file paths out of HardwareData into new PressureData and ForceData
 * tables, each keyed by HardwareDataID, as the step from version 41. MigrationScript creates both
 * tables and copies the paths into them. Only then does it rebuild HardwareData without the path
 * columns, because the rebuild discards them.
 */
using Dapper;

using MotionCatalyst.Logging;

using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps;

/// <summary>
/// Create PressureData and ForceData tables, copy over file paths from HardwareData, remove the file path columns from HardwareData table
/// </summary>
public sealed class MigrationStepTo42 : MigrationStepBase
{
    /// <summary>
    /// The table names double as prefixes for the old column names and for the index and query
    /// names built below.
    /// </summary>
    private const string ForceData    = nameof(ForceData);
    private const string PressureData = nameof(PressureData);

    private static readonly string SqlAddPressureDataTable = SqlTemplateForAddingTable(PressureData);
    private static readonly string SqlAddForceDataTable    = SqlTemplateForAddingTable(ForceData);

    private static readonly string SqlAddPressureDataFromHardwareData = SqlTemplateForMigratingData(PressureData);
    /// <summary>
    /// The force column in HardwareData is ForcePlateDataFilePath, so its old name differs from the
    /// new table name, while pressure reads PressureDataFilePath.
    /// </summary>
    private static readonly string SqlAddForceDataFromHardwareData    = SqlTemplateForMigratingData(ForceData, "ForcePlateData");

    /// <summary>
    /// Keeps only HardwareDataID, MotionPlateVersion and IsLinks; every other HardwareData column
    /// is lost.
    /// </summary>
    private const string SqlAlterHardwareDataTable =
"CREATE TABLE temp_hwData (HardwareDataID integer not null, MotionPlateVersion integer, IsLinks integer); " +
"INSERT INTO temp_hwData SELECT HardwareDataID, MotionPlateVersion, IsLinks FROM HardwareData; " +
"DROP TABLE HardwareData; " +
"ALTER TABLE temp_hwData RENAME TO HardwareData;";

    public MigrationStepTo42(NativeDB db) : base( db, 41 )
    {
    }

    protected override void MigrationScript()
    {
        Log.Model.Debug( "Add PressureData table..." );
        DB.Connection.Execute( SqlAddPressureDataTable );
        Log.Model.Debug( "Add PressureData table...DONE." );

        Log.Model.Debug( "Add ForceData table..." );
        DB.Connection.Execute( SqlAddForceDataTable );
        Log.Model.Debug( "Add ForceData table...DONE." );

        Log.Model.Debug( $"Migrate pressure pad data from the HardwareData table to the {PressureData} table..." );
        DB.Connection.Execute( SqlAddPressureDataFromHardwareData );
        Log.Model.Debug( $"Migrate pressure pad data from the HardwareData table to the {PressureData} table...DONE." );

        Log.Model.Debug( $"Migrate force data from the HardwareData table to the {ForceData} table..." );
        DB.Connection.Execute( SqlAddForceDataFromHardwareData );
        Log.Model.Debug( $"Migrate force pad data from the HardwareData table to the {ForceData} table...DONE." );

        Log.Model.Debug( $"Removing the PressureDataFilePath and ForcePlateDataPath fields from the HardwareData table..." );
        DB.Connection.Execute( SqlAlterHardwareDataTable );
        Log.Model.Debug( $"Removing the PressureDataFilePath and ForcePlateDataPath fields from the HardwareData table...DONE." );
    }

    /// <summary>
    /// The unique index on HardwareDataID allows one file path per hardware row.
    /// </summary>
    private static string SqlTemplateForAddingTable(string name) =>
        $"CREATE TABLE {name} (HardwareDataID integer not null, FilePath text, primary key (HardwareDataID)); " +
        $"CREATE UNIQUE INDEX [IDX_{name}_HardwareDataID] ON [{name}] ([HardwareDataID] );";

    /// <summary>
    /// With oldName defaulting to name, ForceData with 'ForcePlateData' produces SELECT
    /// ForcePlateDataFilePath, HardwareDataID AS ID FROM HardwareData and inserts the result as
    /// ForceData (HardwareDataID, FilePath). Every HardwareData row is copied, including rows whose
    /// path is NULL.
    /// </summary>
    private static string SqlTemplateForMigratingData(string name, string? oldName = null)
    {
        oldName ??= name;

        return
            $"WITH {name}_Query AS (SELECT {oldName}FilePath, HardwareDataID AS ID FROM HardwareData) " +
            $"INSERT INTO {name} (HardwareDataID, FilePath) " +
            $"SELECT ID as HardwareDataID, {oldName}FilePath as FilePath FROM {name}_Query";
    }
}
