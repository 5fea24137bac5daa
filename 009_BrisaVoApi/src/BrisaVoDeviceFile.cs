using System.IO;
using BrisaVo.SDK.Api;
using BrisaVo.SDK.Devices;
using IDevice = BrisaVo.SDK.Devices.IDevice;

namespace BrisaVo.Api
{
    /// <summary>
    /// File for storing BrisaVo devices.
    /// </summary>
    public class BrisaVoDeviceFile : IBrisaVoDeviceFile
    {
        #region ----- Services -----

        private readonly IMxdFileLoader _loader;
        private readonly IBinarySerializer _serializer;
        
        #endregion

        #region ----- Lifecycle -----

        public BrisaVoDeviceFile()
        {
            // Loader and serializer come from the service locator once per instance, so every load
            // and save shares them.
            _loader = SdkServiceLocator.MxdFileLoader();
            _serializer = SdkServiceLocator.Serializer();
        }

        #endregion

        #region ----- Public API -----
        
        /// <inheritdoc />
        public IBrisaVoDevice Load(string driverPath)
        {
            // Path and stream loads both go through the same private load method via an
            // MxdFileSource.
            return load(new MxdFileSource(driverPath));
        }

        /// <inheritdoc />
        public void Save(string filePath, IBrisaVoDevice device)
        {
            // File.Create overwrites an existing file, and the using block closes it even if
            // serialization throws.
            using (Stream stream = File.Create(filePath))
            {
                Save(stream, device);
            }
        }

        #endregion

        #region ----- Working with Stream -----

        /// <inheritdoc />
        public IBrisaVoDevice Load(Stream stream, string deviceName)
        {
            return load(new MxdFileSource(stream, deviceName));
        }

        #endregion

        #region ----- Common Member -----

        /// <summary>
        /// Loads a device using <see cref="MxdFileSource"/> structure.
        /// </summary>
        /// <param name="source">File source structure, containing
        /// data about file as a stream or path to it.</param>
        /// <returns><see cref="IBrisaVoDevice"/> implementation instance.</returns>
        private IBrisaVoDevice load(MxdFileSource source)
        {
            // Each load wraps a freshly loaded SDK device, so separate loads never share device
            // state.
            return new BrisaVoDevice(
                _loader.Load<IDevice>(source));
        }

        /// <inheritdoc />
        public void Save(Stream stream, IBrisaVoDevice device)
        {
            // The stream is left open; the caller owns and disposes it.
            _serializer.Serialize(stream, ((BrisaVoDevice)device).Origin);
        }

        #endregion
    }
}
