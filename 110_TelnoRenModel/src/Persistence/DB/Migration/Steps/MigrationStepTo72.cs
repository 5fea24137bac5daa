/*
 * Replaces the numeric Indicator column of TakeCollect with a text Criteria column holding a label
 * derived from it.
 */
namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 72
    /// </summary>
    internal sealed class MigrationStepTo72 : MigrationSimpleStep
    {
        /// <summary>
        /// The UPDATE must run before DROP COLUMN removes the source values. Values 0 to 4 map to
        /// named labels, and any other value, including NULL, becomes 'Random Take'; e.g. Indicator
        /// 2 gives 'Most Shared Take' and 7 gives 'Random Take'.
        /// </summary>
        private const string Sql = @"
        -- Step 1: Add the new 'Criteria' column to the 'TakeCollect' table
        ALTER TABLE TakeCollect ADD COLUMN Criteria TEXT;

        -- Step 2: Update the 'Criteria' column based on the 'Indicator' column
        UPDATE TakeCollect
        SET Criteria = CASE Indicator
            WHEN 0 THEN 'Most Played Take'
            WHEN 1 THEN 'Most Opened Take'
            WHEN 2 THEN 'Most Shared Take'
            WHEN 3 THEN 'Most Uploaded Take'
            WHEN 4 THEN 'Most Exported Take'
            ELSE 'Random Take'
        END;

        -- Step 3: Drop not necessary column
        ALTER TABLE TakeCollect
        DROP COLUMN Indicator;
";

    /// <summary>
    /// Initializes a new instance of the <see cref="MigrationStepTo72"/> class.
    /// </summary>
    public MigrationStepTo72(NativeDB db) : base(db, 71, Sql)
        {
        }
    }
}
