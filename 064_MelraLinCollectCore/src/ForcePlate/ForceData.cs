/*
 * Holds a sequence of raw force-plate samples along with the data version, plate device type and
 * counterclockwise rotation that describe them, and builds a text summary for diagnostics. Both
 * constructors set the same metadata. The array overload keeps the caller's array, while the
 * enumerable overload builds a new one. Channel indices are read from the first frame only.
 */
namespace MelraLin.Collect.Core.ForcePlate
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
    using TelnoRen.Utilities;
    using TelnoRen.Collect.HardwareVersions;
    using UnitsNet;

    /// <summary>
    /// Container for collect data.
    /// </summary>
    public sealed record ForceData
    {
        private readonly RawForceSample[] _frames;

        public ForceData(ForcePlateDataVersion version, ForcePlateDeviceType deviceType, Angle rotationCcw,
            RawForceSample[] samples)
        {
            Version = version;
            ForcePlateType = deviceType;
            RotationCcw = rotationCcw;
            // The array reference is stored without copying, so later changes the caller makes to
            // it show up in Count, GetFrames and ToString.
            _frames = samples;
        }

        public ForceData(ForcePlateDataVersion version, ForcePlateDeviceType deviceType, Angle rotationCcw,
            IEnumerable<RawForceSample> samples)
        {
            Version = version;
            ForcePlateType = deviceType;
            RotationCcw = rotationCcw;
            // ToArray runs the sequence once here, so a lazy source is evaluated at construction
            // and not on later reads.
            _frames = samples.ToArray();
        }

        public int Count => _frames.Length;

        public ForcePlateDeviceType ForcePlateType { get; }

        public ForcePlateDataVersion Version { get; }

        private IReadOnlyCollection<int> GetChannels()
        {
            // With no frames there is nothing to read channels from, so ToString reports zero
            // channels.
            if (_frames.Length == 0)
            {
                return Array.Empty<int>();
            }

            return _frames[0].ChannelIndices.ToList();
        }

        public Angle RotationCcw { get; }

        /// <summary>
        /// Returns the stored array itself through a read-only list interface; no copy is made.
        /// </summary>
        public IReadOnlyList<RawForceSample> GetFrames() => _frames;

        public override string ToString()
        {
            const string INDENT_TAB = " ";

            StringBuilder builder = new StringBuilder();
            
            builder.AppendLine($" --- {nameof(ForceData)} object ---");
            builder.AppendLine($"{nameof(Version)}: {Version}");
            builder.AppendLine($"{nameof(ForcePlateType)}: {ForcePlateType}");
            builder.AppendLine($"{nameof(RotationCcw)}: {RotationCcw}");
            builder.AppendLine($" # frames: {Count}");
            // Caps the frame listing at ten. For example, 25 frames prints frames 0 to 9, while
            // the count line above still shows 25.
            int max = (_frames.Length > 10) ? 10 : _frames.Length;
            for (int ii = 0; ii < max; ii++)
            {
                builder.AppendLine($"{INDENT_TAB}Frame {ii}: {_frames[ii]}");
            }
            IReadOnlyCollection<int> channelIndices = GetChannels();
            builder.AppendLine($"# channels: {channelIndices.Count}");
            foreach ((var channel, var channelNum) in channelIndices.WithIndex())
            {
                builder.AppendLine($"{INDENT_TAB}Channel {channelNum}: {channel}");
            }
            
            return builder.ToString();
        }
    }
}
