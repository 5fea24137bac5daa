/*
 * Adds three integer columns, Mirror, Flip and Rotation, to VideoClip by passing one SQL batch and
 * 34 to the simple-step base.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations
{
    internal sealed class MigrationStepTo35 : MigrationSimpleStep
    {
        private const string SQL = $@"ALTER TABLE VideoClip ADD COLUMN Mirror INTEGER; 
                                     ALTER TABLE VideoClip ADD COLUMN Flip INTEGER;   
                                     ALTER TABLE VideoClip ADD COLUMN Rotation INTEGER;";
        public MigrationStepTo35(NativeDB db) : base(db, 34, SQL)
        {
        }
    }
}
