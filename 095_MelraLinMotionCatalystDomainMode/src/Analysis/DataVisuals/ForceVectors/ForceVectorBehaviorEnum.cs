namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.ForceVectors
{
    /// <summary>
    /// Members start at 1, so an unassigned field defaults to 0, which matches no named behaviour.
    /// </summary>
    public enum ForceVectorBehaviorEnum
        {
        /// <summary>
        /// The vector appears in a fixed position with the orientation following the orientation of the center of pressure.
        /// </summary>
        FixedPosition = 1,
        /// <summary>
        /// The vector's origin follows the center of pressure.
        /// </summary>
        FollowCenterOfPressure = 2,
        // The vector's origin is the sensor plate's zero point (110 CalibrationHelper).
        ZeroOnSensorPlate = 3
        }
    }
