/*
 * Edits the four crop margins of a video source. The constructor loads them from SettingsCommon
 * through the property setters. Each setter raises a negative value to zero and writes the result
 * back to SettingsCommon only when SetValue reports that the field changed.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.WpfFramework.VM;
using TelnoRen.ViewModel.Interfaces;
using System;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    public class CameraSettingsEntryCropVM : ViewModelBase, ICameraSettingsEntryCropVM
    {
        /// <summary>
        /// The setter is public, so replacing VideoSource redirects later writes but does not
        /// reload the four fields.
        /// </summary>
        public VideoSource VideoSource { get; set; }

        public CameraSettingsEntryCropVM(VideoSource videoSource)
        {
            VideoSource = videoSource;
            // Assigning through the setters applies the same clamp to the stored values; for
            // example, a stored CropLeft of 12 sets the field to 12.
            Left = VideoSource.SettingsCommon.CropLeft;
            Right = VideoSource.SettingsCommon.CropRight;
            Top = VideoSource.SettingsCommon.CropTop;
            Bottom = VideoSource.SettingsCommon.CropBottom;
        }

        public int Left
        {
            get => _left;
            set
            {
                // Clamping comes before SetValue, so an entry of -4 is stored, and written on
                // change, as 0.
                value = Math.Max(0, value);
                if (SetValue(ref _left, value))
                {
                    VideoSource.SettingsCommon.CropLeft = value;
                }
            }
        }

        public int Right
        {
            get => _right;
            set
            {
                value = Math.Max(0, value);
                if (SetValue(ref _right, value))
                {
                    VideoSource.SettingsCommon.CropRight = value;
                }
            }
        }

        public int Top
        {
            get => _top;
            set
            {
                value = Math.Max(0, value);
                if (SetValue(ref _top, value))
                {
                    VideoSource.SettingsCommon.CropTop = value;
                }
            }
        }

        public int Bottom
        {
            get => _bottom;
            set
            {
                value = Math.Max(0, value);
                if (SetValue(ref _bottom, value))
                {
                    VideoSource.SettingsCommon.CropBottom = value;
                }
            }
        }

        #region Members
        private int _left;
        private int _right;
        private int _top;
        private int _bottom;
        #endregion
    }
}
