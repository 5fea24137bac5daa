/*
 * Adds the Mirror, Flip and Rotation integer columns to VideoClip through one SQL batch given to
 * the simple-step base with 34.
 */
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    internal class MigrationStepTo35 : MigrationSimpleStep
    {
        /// <summary>
        /// None of the columns has a default, so every existing row gets NULL in each of them.
        /// </summary>
        const string SQL = @"ALTER TABLE VideoClip ADD COLUMN Mirror INTEGER; 
                                     ALTER TABLE VideoClip ADD COLUMN Flip INTEGER;   
                                     ALTER TABLE VideoClip ADD COLUMN Rotation INTEGER;";

        public MigrationStepTo35(NativeDB db) : base(db, 34, SQL)
        {
        }
    }
}
