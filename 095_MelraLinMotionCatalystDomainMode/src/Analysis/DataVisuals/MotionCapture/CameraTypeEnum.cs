/*
 * Lists two camera projections; Orthographic, value 0, is the default.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture
{
    public enum CameraTypeEnum
    {
        Orthographic,
        Perspective
    }
}
