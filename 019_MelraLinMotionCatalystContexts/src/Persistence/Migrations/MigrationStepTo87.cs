using MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;
using TelnoRen.Installation;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

/// <summary>
/// Migration step to version 87: adds the nullable Take.StationId text column
/// when it is not present yet.
/// </summary>
internal sealed class MigrationStepTo87 : MigrationStepBase
{
    /// <summary>
    /// Starts from version 86.
    /// </summary>
    public MigrationStepTo87(NativeDB db) : base(db, 86)
    {
    }

    protected override void MigrationScript()
    {
        // Step 83 may already have added StationId as TEXT, so the existence check, which ignores
        // case, turns this into a no-op on those databases.
        AddColumnIfMissing("Take", "StationId", "TEXT NULL");
    }

    private void AddColumnIfMissing(string table, string column, string type)
    {
        if (!DB.CheckIfColumnExists(table, column, System.StringComparer.OrdinalIgnoreCase))
        {
            DB.ExecuteNonQuery($"ALTER TABLE {table} ADD COLUMN {column} {type};");
        }
    }
}
