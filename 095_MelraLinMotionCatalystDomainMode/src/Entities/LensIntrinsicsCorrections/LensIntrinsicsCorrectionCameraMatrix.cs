using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.LensIntrinsicsCorrections
{
    /// <summary>
    /// Camera matrix intrinsics derived from OpenCV calibration-.
    /// </summary>
    public class LensIntrinsicsCorrectionCameraMatrix
    {
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Every matrix entry belongs to exactly one correction through this key.
        /// </summary>
        public int LensIntrinsicsCorrectionId { get; set; }
        [ForeignKey(nameof(LensIntrinsicsCorrectionId))]
        public virtual LensIntrinsicsCorrection LensIntrinsicsCorrection { get; set; }

        /// <summary>
        /// For a 3x3 calibration matrix values should have the following index order:
        ///    int n = 0;
        ///    settings.CalibrationMatrix[0, 0] = CameraMatrix[n++].Value;     // fx
        ///    settings.CalibrationMatrix[0, 2] = CameraMatrix[n++].Value;     // cx
        ///    settings.CalibrationMatrix[1, 1] = CameraMatrix[n++].Value;     // fy
        ///    settings.CalibrationMatrix[1, 2] = CameraMatrix[n++].Value;     // cy
        ///    settings.CalibrationMatrix[2, 2] = CameraMatrix[n++].Value;     // 1.0
        /// </summary>
        public int ListIndex { get; set; }

        /// <summary>
        /// Only five entries are stored; the zero cells of the 3x3 matrix are implied. For example
        /// fx=1000, cx=960, fy=1000, cy=540, 1.0.
        /// </summary>
        public double Value { get; set; }
    }
}
