/*
 * Lets the view rotate a video source in 90-degree steps and toggle its flip and mirror flags. The
 * source's common settings are the single store of these values.
 */
using System.Windows.Input;

using MelraLin.Collect.Core.Video;
using MelraLin.WpfFramework.VM;

using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    public class CameraSettingsEntryMirrorRotateVM : ViewModelBase, ICameraSettingsEntryMirrorRotateVM
    {
        private ICommand _rotate90CCWCommand;
        private ICommand _rotate90CWCommand;
        private bool _flipImage;
        private bool _mirrorImage;

        public VideoSource VideoSource { get; set; }

        public CameraSettingsEntryMirrorRotateVM(VideoSource videoSource)
        {
            VideoSource = videoSource;
        }

        public ICommand Rotate90CCWCommand => _rotate90CCWCommand ?? (_rotate90CCWCommand = new DelegateCommand(() => HandleRotateChange(-90)));

        public ICommand Rotate90CWCommand => _rotate90CWCommand ?? (_rotate90CWCommand = new DelegateCommand(() => HandleRotateChange(90)));

        private void HandleRotateChange(int i)
        {
            // The remainder keeps the sign of the sum, so rotation stays between -270 and 270.
            // From 270, clockwise gives 360 % 360 = 0, while from 0, counterclockwise gives -90.
            VideoSource.SettingsCommon.Rotate += i;
            VideoSource.SettingsCommon.Rotate %= 360;
        }

        public bool FlipImage
        {
            // Reading refreshes the backing field from the source, so the setter's change check
            // compares against the source's current flag.
            get { return _flipImage = VideoSource.SettingsCommon.Flip; }
            set
            {
                if (SetValue(ref _flipImage, value))
                {
                    VideoSource.SettingsCommon.Flip = value;
                }
            }
        }

        public bool MirrorImage
        {
            get { return _mirrorImage = VideoSource.SettingsCommon.Mirror; }
            set
            {
                if (SetValue(ref _mirrorImage, value))
                {
                    VideoSource.SettingsCommon.Mirror = value;
                }
            }
        }
    }
}
