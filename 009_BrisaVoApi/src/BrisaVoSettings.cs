using System.Drawing;
using BrisaVo.SDK.Devices;

namespace BrisaVo.Api
{
    /// <summary>
    /// MxDevice settings.
    /// </summary>
    public class BrisaVoSettings : IBrisaVoSettings
    {
        internal BrisaVoSettings(MexSettings origin)
        {
            // The wrapper reads and writes through to this object, so changes reach the device
            // settings directly.
            Origin = origin;
        }

        /// <inheritdoc />
        public BrisaVoSettings() : this(new MexSettings())
        {
        }

        internal MexSettings Origin { get; set; }

        #region Port Settings

        /// <inheritdoc />
        public string Port
        {
            get => Origin.Port;
            set => Origin.Port = value;
        }

        #endregion

        #region Batch Mode Settings

        /// <inheritdoc />
        public int FramesPerRequest
        {
            get => Origin.FramesPerRequest;
            set => Origin.FramesPerRequest = value;
        }

        /// <inheritdoc />
        public int BatchModeFps
        {
            // BatchModeFps and FrameSize are read through DeviceSettings, so Origin must also be a
            // DeviceSettings or these throw.
            get => ((DeviceSettings)Origin).BatchModeFps;
            set => ((DeviceSettings)Origin).BatchModeFps = value;
        }

        #endregion

        #region Record Settings

        /// <inheritdoc />
        public Size FrameSize => ((DeviceSettings)Origin).FrameSize;

        #endregion



        /// <summary>
        /// Parses <see cref="IBrisaVoSettings"/> to <see cref="BrisaVoSettings"/>
        /// by creating a new instance.
        /// </summary>
        internal static BrisaVoSettings Parse(IBrisaVoSettings settings)
        {
            // An existing BrisaVoSettings is returned as the same instance. Any other
            // implementation is copied into new settings, and only FPS, frames per request and
            // port carry over.
            return settings as BrisaVoSettings ?? new BrisaVoSettings
            {
                BatchModeFps = settings.BatchModeFps,
                FramesPerRequest = settings.FramesPerRequest,
                Port = settings.Port
            };
        }

    }

}
