using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelraLin.MotionCatalyst.DomainModel.Entities.LensIntrinsicsCorrections
{
    /// <summary>
    /// Image distortion coefficients derived from OpenCV calibration.
    /// </summary>
    public class LensIntrinsicsCorrectionDistortionCoefficients
    {
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Every coefficient belongs to exactly one correction through this key.
        /// </summary>
        public int LensIntrinsicsCorrectionId { get; set; }
        [ForeignKey(nameof(LensIntrinsicsCorrectionId))]
        public virtual LensIntrinsicsCorrection LensIntrinsicsCorrection { get; set; }

        /// <summary>
        /// DistortionCoefficients are defined the following index order:
        ///    settings.DistortionCoeffs[0] = DistortionCoefficients[n++].Value;   // K1
        ///    settings.DistortionCoeffs[1] = DistortionCoefficients[n++].Value;   // K2
        ///    settings.DistortionCoeffs[2] = DistortionCoefficients[n++].Value;   // P1
        ///    settings.DistortionCoeffs[3] = DistortionCoefficients[n++].Value;   // P2
        ///    settings.DistortionCoeffs[4] = DistortionCoefficients[n++].Value;   // K3
        /// </summary>
        public int ListIndex { get; set; }

        /// <summary>
        /// With tangential terms fixed at zero by the recommended flags, the P1 and P2 values would
        /// be 0.0 while K1, K2 and K3 carry the radial fit.
        /// </summary>
        public double Value { get; set; }
    }
}
