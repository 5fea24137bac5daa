using System.ComponentModel;
using System.Drawing;

namespace BrisaVo.Api
{
    /// <summary>
    /// Device settings API.
    /// </summary>
    public interface IBrisaVoSettings
    {
        #region Port Settings

        /// <summary>
        /// Name of the device port.
        /// </summary>
        [Browsable(true)]
        [DisplayName("Port")]
        [Description("Name of the BrisaVo port.")]
        [Category("Port Settings")]
        string Port { get; set; }

        #endregion

        #region Batch Mode Settings

        /// <summary>
        /// Number of frames returned on one request.
        /// </summary>
        [DisplayName("Frames per Request")]
        [Description("Number of frames returned on one request. Makes sense for batch reading only.")]
        [Category("Batch Mode")]
        int FramesPerRequest { get; set; }

        /// <summary>
        /// Desired Frames Per Second (FPS) rate for batch reading mode.
        /// </summary>
        [DisplayName("Batch Mode FPS")]
        [Description("Desired Frames Per Second (FPS) rate for batch reading mode. Must be between 1 and 1000. NOTE: Actual speed will not exceed the hardware capability.")]
        [Category("Batch Mode")]
        int BatchModeFps { get; set; }

        #endregion

        #region Record Settings

        /// <summary>
        /// Size of a frame read from the device.
        /// </summary>
        [DisplayName("Frame Size")]
        [Description("Size of a frame read from the device.")]
        [Category("Record settings")]
        Size FrameSize { get; }

        #endregion

    }
}
