/*
 * Converts a 3x3 rotation matrix to Euler angles with OpenCV's RQ decomposition, which returns
 * degrees about X, Y and Z; they come back as yaw, pitch and roll in that order.
 */
using Emgu.CV;
using UnitsNet;

namespace MelraLin.Video.Filtering.CV;

public static class MathHelper
{
    public static (Angle yaw, Angle pitch, Angle roll) RotationMatrixToEulerAngles(Mat R)
    {
        return exec(R);

        static (Angle yaw, Angle pitch, Angle roll) exec(Mat r) // Die eigentliche Funktion
        {
            // RQDecomp3x3 needs two 3x3 double output matrices; they are only scratch space and
            // are disposed on return.
            using var mtxR = new Mat(3, 3, Emgu.CV.CvEnum.DepthType.Cv64F, 1);
            using var mtxQ = new Mat(3, 3, Emgu.CV.CvEnum.DepthType.Cv64F, 1);

            var euler = CvInvoke.RQDecomp3x3(r, mtxR, mtxQ);
            return (Angle.FromDegrees(euler.X), Angle.FromDegrees(euler.Y), Angle.FromDegrees(euler.Z));
        }
    }
}
