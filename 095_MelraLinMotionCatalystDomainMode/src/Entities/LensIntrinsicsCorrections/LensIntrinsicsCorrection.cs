using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.LensIntrinsicsCorrections
{
    /// <summary>
    /// Represents a correction made to the lens intrinsics for a given video take.
    /// </summary>
    /// <remarks>
    /// The calibration settings are generally derived from OpenCV calibration, and applied to OpenCV
    /// undistort on import into the 3D RVP´scene.
    ///
    /// Recommended degrees of freedom to calibrate for unknown lenses are those consumed by the following:
    ///  - int flags = cv::CALIB_FIX_PRINCIPAL_POINT | cv::CALIB_ZERO_TANGENT_DIST | cv::CALIB_FIX_ASPECT_RATIO;
    /// </remarks>
    public class LensIntrinsicsCorrection
    {
        /// <summary>
        /// The key doubles as the foreign key to the video clip, so there is at most one correction
        /// per clip and the clip must exist before this row is saved.
        /// </summary>
        [Key]
        [ForeignKey(nameof(VideoClip))]
        public int Id { get; set; }
        public virtual Videos.VideoClip VideoClip { get; set; }

        /// <summary>
        /// Rows carry no fixed order in the database; sort by ListIndex before reading values into
        /// the 3x3 matrix, because the index order below decides which cell each value fills.
        /// </summary>
        public virtual ICollection<LensIntrinsicsCorrectionCameraMatrix> CameraMatrix { get; set; } = new List<LensIntrinsicsCorrectionCameraMatrix>();

        /// <summary>
        /// Sort by ListIndex before use; a missing or repeated index shifts every later coefficient
        /// into the wrong slot.
        /// </summary>
        public virtual ICollection<LensIntrinsicsCorrectionDistortionCoefficients> DistortionCoefficients { get; set; } = new List<LensIntrinsicsCorrectionDistortionCoefficients>();
    }
}
