/*
 * Creates storage for lens intrinsics corrections: one parent table keyed by
 * LensIntrinsicsCorrectionID, and two child tables with one numeric value per row. The base step
 * receives 72 together with the script.
 */
using TelnoRen.Model.Persistence.DB.NativeSQL;

namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    internal sealed class MigrationStepTo73 : MigrationSimpleStep
    {
        /// <summary>
        /// A camera matrix or coefficient list is read back by selecting the rows for one
        /// correction ID, which the two indexes serve, and ordering them by ListIndex.
        /// </summary>
        private const string Sql = @"
        CREATE TABLE LensIntrinsicsCorrectionCameraMatrix (
            CameraMatrixID             INTEGER NOT NULL,
            LensIntrinsicsCorrectionID INTEGER,
            ListIndex                  INTEGER,
            Value                      NUMERIC,
            PRIMARY KEY (CameraMatrixID)
        );

        CREATE INDEX idx_LCCM_LensIntrinsicsCorrectionID ON LensIntrinsicsCorrectionCameraMatrix (LensIntrinsicsCorrectionID);

        CREATE TABLE LensIntrinsicsCorrectionDistortionCoefficients (
            DistortionCoefficientID INTEGER NOT NULL,
            LensIntrinsicsCorrectionID   INTEGER,
            ListIndex               INTEGER,
            Value                   NUMERIC,
            PRIMARY KEY (DistortionCoefficientID)
        );

        CREATE INDEX idx_LCDD_LensIntrinsicsCorrectionID ON LensIntrinsicsCorrectionDistortionCoefficients (LensIntrinsicsCorrectionID);

        CREATE TABLE LensIntrinsicsCorrection (
            LensIntrinsicsCorrectionID INTEGER NOT NULL,
            PRIMARY KEY(LensIntrinsicsCorrectionID)
        );
";

        public MigrationStepTo73(NativeDB db)
            : base(db, 72, Sql)
        {
        }
    }
}
