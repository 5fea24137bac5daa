/*
 * Adds the OnlineID and ThumbnailFilename columns to the Lesson table, each only when a column
 * check finds it missing. The two columns are handled one at a time. A SqliteException on one is
 * logged as a warning, so the other is still tried and the step does not fail.
 */
using MelraLin.Utils.Extensions;

using Microsoft.Data.Sqlite;

using MotionCatalyst.Logging;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo33 : MigrationStepBase
{
    public MigrationStepTo33(NativeDB db) : base(db, 32)
    {
    }

    protected override void MigrationScript()
    {
        var d = new Dictionary<string, string>();

        d.Add("OnlineID", "ALTER TABLE Lesson ADD COLUMN OnlineID INTEGER");
        d.Add("ThumbnailFilename", "ALTER TABLE Lesson ADD COLUMN ThumbnailFilename TEXT");

        foreach (KeyValuePair<string, string> pair in d)
        {
            string col = pair.Key;
            string sql = pair.Value;


            try
            {
                if (!DB.CheckIfColumnExists("Lesson", col))
                {
                    Log.Model.Debug("Adding column [{0}]".FormatWith(col));

                    DB.ExecuteNonQuery(sql);
                }

            }
            catch (SqliteException ex)
            {
                Log.Model.Warn(ex, "Failed to create column [{0}]. Most likely it already exists, which is fine.".FormatWith(col));
            }
        }
    }
}
