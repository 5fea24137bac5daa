/*
 * Three subject focus actions; Hold is zero, so default is Hold.
 */
namespace TelnoRen.Model.Analysis.DataVisuals.MotionCapture;

public enum SubjectFocusAction
{
    Hold,
    Focus,
    Clear
}
