using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Types;

namespace TelnoRen.Model.Analysis.DataVisuals.MotionCapture
{
    /// <summary>
    /// Result of processing a pose frame through <see cref="SubjectFocusTracker"/>.
    /// The caller uses this to decide whether to update the subject focus rect.
    /// </summary>
    public readonly record struct SubjectFocusResult(
        SubjectFocusAction Action,
        FloatRect Rect)
    {
        /// <summary>
        /// Hold and Clear carry a default rect that callers must ignore; only Focus has a
        /// meaningful Rect.
        /// </summary>
        public static readonly SubjectFocusResult Hold = new(SubjectFocusAction.Hold, default);
        public static readonly SubjectFocusResult Clear = new(SubjectFocusAction.Clear, default);
        public static SubjectFocusResult Focus(FloatRect rect) => new(SubjectFocusAction.Focus, rect);
    }
}
