namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 68
    /// </summary>
    internal sealed class MigrationStepTo68 : MigrationSimpleStep
    {
        /// <summary>
        /// Each capture row must reference a video clip and a BVH file path; both columns reject
        /// NULL.
        /// </summary>
        private const string Sql = @"
        CREATE TABLE MotionCapture (
               MotionCaptureID INTEGER NOT NULL,
               VideoClipID INTEGER NOT NULL,
               BvhFilePath TEXT NOT NULL,
               PRIMARY KEY (MotionCaptureID));";

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepTo68"/> class.
        /// </summary>
        public MigrationStepTo68(NativeDB db) : base(db, 67, Sql)
        {
        }
    }
}
