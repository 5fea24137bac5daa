/*
 * Creates storage for lens corrections: a parent table holding only an ID, and two child tables
 * that each store one numeric list element per row, tied to the parent by a matching
 * LensIntrinsicsCorrectionID value and ordered by ListIndex, with no declared foreign keys.
 */
namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

internal sealed class MigrationStepTo73(NativeDB db) : MigrationSimpleStep(db, 72, Sql)
{
    /// <summary>
    /// The indexes on LensIntrinsicsCorrectionID let all elements of one correction be fetched
    /// without scanning the whole child table.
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
}
