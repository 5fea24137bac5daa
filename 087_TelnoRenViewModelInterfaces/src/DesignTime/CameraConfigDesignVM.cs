/*
 * Design-time camera configuration model that reports all four camera types as active at once, so
 * every type-specific section of a view can be shown together. Only the DirectShow and uEye
 * sub-models are created; the Prosilica and PointGrey ones stay null.
 */
namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class CameraConfigDesignVM : ICameraConfigVM
    {
        public CameraConfigDesignVM()
        {
            IsPointGreyType = true;
            IsProsilicaGigEType = true;
            IsDirectShowType = true;
            IsUEyeType = true;
            DirectShowVM = new CameraSettingsEntryDirectShowConfigDesignVM();
            UEyeVM = new CameraSettingsEntryUEyeDesignVM();
        }

        public void SetAutoUpdate(bool enable) { }

        public bool IsDirectShowType { get; private set; }
        public ICameraSettingsEntryDirectShowConfigVM DirectShowVM { get; private set; }

        public bool IsProsilicaGigEType { get; private set; }
        public ICameraSettingsEntryProsilicaConfigVM ProsilicaVM { get; private set; }

        public bool IsUEyeType { get; private set; }
        public ICameraSettingsEntryUEyeConfigVM UEyeVM { get; private set; }

        public bool IsPointGreyType { get; private set; }
        public ICameraSettingsEntryPointGreyConfigVM PointGreyVM { get; private set; }

        /// <summary>
        /// Always true, so the exposure warning is visible in the designer.
        /// </summary>
        public bool ShowFpsLimitedByExposureWarning { get { return true; } }
    }
}
