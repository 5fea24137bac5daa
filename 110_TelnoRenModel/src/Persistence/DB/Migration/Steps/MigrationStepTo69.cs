namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 69
    /// </summary>
    internal sealed class MigrationStepTo69 : MigrationSimpleStep
    {
        /// <summary>
        /// Moves the link from video clip to hardware data via the clip's HardwareDataID, then
        /// drops VideoClipID. Captures whose clip is missing keep a NULL HardwareDataID.
        /// </summary>
        private const string Sql = @"
        ALTER TABLE MotionCapture
        ADD HardwareDataID INT;

        UPDATE MotionCapture
        SET HardwareDataID = (SELECT vc.HardwareDataID
        FROM VideoClip vc
        WHERE vc.VideoClipID = MotionCapture.VideoClipID);

        ALTER TABLE MotionCapture
        DROP COLUMN VideoClipID;
";

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepTo69"/> class.
        /// </summary>
        public MigrationStepTo69(NativeDB db) : base(db, 68, Sql)
        {
        }
    }
}
