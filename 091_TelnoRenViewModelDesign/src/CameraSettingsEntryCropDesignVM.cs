/*
 * Holds four settable crop margins and works out IsCroppingActive from them on each read, so the
 * flag always matches the margins.
 */
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Design
{
    public sealed class CameraSettingsEntryCropDesignVM : ICameraSettingsEntryCropVM
    {
        public int Left
        {
            get;
            set;
        }
        public int Right
        {
            get;
            set;
        }
        public int Top
        {
            get;
            set;
        }
        public int Bottom
        {
            get;
            set;
        }
        public bool IsCroppingActive
        {
            get
            {
                // True when any margin is positive. For example, Left 0, Right 0, Top 5, Bottom 0
                // gives true; all zero or all negative gives false.
                return (Left > 0 || Right > 0 || Top > 0 || Bottom > 0);
            }
        }
    }
}
