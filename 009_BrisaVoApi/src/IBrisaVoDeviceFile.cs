using System.IO;
using JetBrains.Annotations;

namespace BrisaVo.Api
{
    /// <summary>
    /// File for storing <see cref="IBrisaVoDevice"/> devices.
    /// </summary>
    public interface IBrisaVoDeviceFile
    {
        /// <summary>
        /// <para>
        /// Loads <see cref="IBrisaVoDevice"/> from file by a given relative path
        /// </para>
        /// <para>
        /// If the provided path is <c>null</c> or <c>empty</c> - the
        /// method trows an exception.</para>
        /// </summary>
        [CanBeNull]
        IBrisaVoDevice Load([NotNull] string driverPath);

        /// <summary>
        /// <para>
        /// Loads <see cref="IBrisaVoDevice"/> from file by a given stream.
        /// </para>
        /// <para>
        /// If the provided path is <c>null</c> or <c>empty</c> or a stream is
        /// <c>null</c> - the method trows an exception.</para>
        /// </summary>
        /// <param name="stream">A stream which represents a <c>mxd</c> file. Must be
        /// <c>readable</c>.</param>
        /// <param name="deviceName">Device name to initialize matching device.</param>
        [CanBeNull]
        IBrisaVoDevice Load([NotNull] Stream stream,
            [NotNull] string deviceName);

        /// <summary>
        /// Saves <see cref="IBrisaVoDevice"/> to file by a given path.
        /// </summary>
        void Save([NotNull] string filePath, [NotNull] IBrisaVoDevice device);
    }
}
