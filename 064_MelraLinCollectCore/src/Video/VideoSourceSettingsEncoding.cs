/*
 * Holds the settings applied when encoding a source's video: a deflicker flag, raw-frame saving
 * and an encoding-time resize separate from the capture resize, defaulting to no deflicker and a
 * default resize.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;

namespace MelraLin.Collect.Core.Video
{
    public class VideoSourceSettingsEncoding
    {
        public VideoSourceSettingsEncoding()
        {
            ResizeEncoding = new VideoResizeInfo();
            EncodeWithDeflickerFilter = false;
        }

        #region Filter encoding settings

        public bool EncodeWithDeflickerFilter { get; set; }
        /// <summary>
        /// Expression-bodied with no setter, so it always reads false and nothing can switch it on.
        /// </summary>
        public bool SaveInterlaced => false; //Remove all de-interlacing capabilities
        public bool SaveRawFrames { get; set; }

        #endregion

        #region Video resize attributes

        public VideoResizeInfo ResizeEncoding { get; set; }

        #endregion
    }
}
