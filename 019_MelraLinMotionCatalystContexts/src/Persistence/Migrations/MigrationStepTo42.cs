/*
 * Moves the pressure and force file paths out of HardwareData into two new tables, PressureData
 * and ForceData, each keyed by HardwareDataID. MigrationScript creates both tables from one
 * template and copies each HardwareData row's path into them. It then rebuilds HardwareData with
 * only HardwareDataID, MotionPlateVersion and IsLinks. The copies must run before the rebuild,
 * because the rebuild discards the path columns.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

public sealed class MigrationStepTo42(NativeDB db) : MigrationStepBase(db, 41)
{
    private const string ForceData = "ForceData";
    private const string PressureData = "PressureData";

    /// <summary>
    /// Built once when the type is initialised, from the shared templates.
    /// </summary>
    private static readonly string SqlAddPressureDataTable = SqlTemplateForAddingTable(PressureData);
    private static readonly string SqlAddForceDataTable = SqlTemplateForAddingTable(ForceData);

    private static readonly string SqlAddPressureDataFromHardwareData = SqlTemplateForMigratingData(PressureData);
    /// <summary>
    /// The force path lives in a differently named old column, ForcePlateDataFilePath, so the old
    /// name is passed explicitly.
    /// </summary>
    private static readonly string SqlAddForceDataFromHardwareData = SqlTemplateForMigratingData(ForceData, "ForcePlateData");

    /// <summary>
    /// Rebuilds the table through a temporary copy. Columns other than the three listed are
    /// dropped.
    /// </summary>
    private const string SqlAlterHardwareDataTable =
        "CREATE TABLE temp_hwData (HardwareDataID integer not null, MotionPlateVersion integer, IsLinks integer); " +
        "INSERT INTO temp_hwData SELECT HardwareDataID, MotionPlateVersion, IsLinks FROM HardwareData; " +
        "DROP TABLE HardwareData; " +
        "ALTER TABLE temp_hwData RENAME TO HardwareData;";


    protected override void MigrationScript()
    {
        Log.Model.Debug("Add PressureData table...");
        DB.Connection.Execute(SqlAddPressureDataTable);
        Log.Model.Debug("Add PressureData table...DONE.");

        Log.Model.Debug("Add ForceData table...");
        DB.Connection.Execute(SqlAddForceDataTable);
        Log.Model.Debug("Add ForceData table...DONE.");


        Log.Model.Debug($"Migrate pressure pad data from the HardwareData table to the {PressureData} table...");
        DB.Connection.Execute(SqlAddPressureDataFromHardwareData);
        Log.Model.Debug($"Migrate pressure pad data from the HardwareData table to the {PressureData} table...DONE.");

        Log.Model.Debug($"Migrate force data from the HardwareData table to the {ForceData} table...");
        DB.Connection.Execute(SqlAddForceDataFromHardwareData);
        Log.Model.Debug($"Migrate force pad data from the HardwareData table to the {ForceData} table...DONE.");


        Log.Model.Debug($"Removing the PressureDataFilePath and ForcePlateDataPath fields from the HardwareData table...");
        DB.Connection.Execute(SqlAlterHardwareDataTable);
        Log.Model.Debug($"Removing the PressureDataFilePath and ForcePlateDataPath fields from the HardwareData table...DONE.");
    }

    /// <summary>
    /// For 'PressureData' this gives a table of HardwareDataID and FilePath, plus a unique index
    /// named IDX_PressureData_HardwareDataID.
    /// </summary>
    private static string SqlTemplateForAddingTable(string name)
    {
        return $"CREATE TABLE {name} (HardwareDataID integer not null, FilePath text, primary key (HardwareDataID)); " +
               $"CREATE UNIQUE INDEX [IDX_{name}_HardwareDataID] ON [{name}] ([HardwareDataID] );";
    }

    /// <summary>
    /// Copies one row per HardwareData row, including rows whose path is null. For example, name
    /// 'ForceData' with oldName 'ForcePlateData' reads ForcePlateDataFilePath into
    /// ForceData.FilePath.
    /// </summary>
    private static string SqlTemplateForMigratingData(string name, string? oldName = null)
    {
        oldName ??= name;
        return $"WITH {name}_Query AS (SELECT {oldName}FilePath, HardwareDataID AS ID FROM HardwareData) " +
               $"INSERT INTO {name} (HardwareDataID, FilePath) " +
               $"SELECT ID as HardwareDataID, {oldName}FilePath as FilePath FROM {name}_Query";
    }
}
