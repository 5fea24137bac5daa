using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;

namespace MelraLin.Collect.Core.ForcePlate
{
    /// <summary>
    /// Frame representing the forces of the weighted platform in the zero position.
    /// </summary>
    public class ForcePlateZeroFrame : ForceSample
    {
        /// <summary>
        /// Every zero frame has timestamp TimeSpan.Zero, including one seeded from a sample with
        /// another time. Empty has no channels. The V1 and V2 frames hold every channel of that
        /// data version at 0.
        /// </summary>
        public static ForcePlateZeroFrame Empty = new ForcePlateZeroFrame(new Dictionary<int, float>());
        public static ForcePlateZeroFrame EmptyZeroForV1 = new ForcePlateZeroFrame(ForcePlateDataChannels.V1Indices.AllChannels);
        public static ForcePlateZeroFrame EmptyZeroForV2 = new ForcePlateZeroFrame(ForcePlateDataChannels.V2Indices.AllChannels);

        /// <summary>
        /// One 0f value per channel index, in the same order.
        /// </summary>
        private ForcePlateZeroFrame(IReadOnlyList<int> channelIndices) : base(channelIndices, channelIndices.Select(_ => 0d).ToArray(), TimeSpan.Zero)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ForcePlateZeroFrame" /> class.
        /// </summary>
        /// <param name="channelToSample">Channel index mapped to sampled force in {V}.</param>
        public ForcePlateZeroFrame(IDictionary<int, float> channelToSample)
            : base(channelToSample.Keys.ToList().AsReadOnly(), channelToSample.Values.Select(v => (double)v).ToArray(), TimeSpan.Zero)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ForcePlateZeroFrame" /> class, using another <see cref="ForceSample" /> to seed its value.
        /// </summary>
        public ForcePlateZeroFrame(ForceSample forceSample)
            : base(forceSample.ChannelIndices, forceSample.Values, TimeSpan.Zero)
        {
        }
        
        public override string ToString()
        {
            // Invariant culture with at most two decimals, so channel 3 at 0.126 prints as "[3:
            // 0.13]" and at 1.5 as "[3: 1.5]".
            return $"Zero frame: [{String.Join(", ", ChannelIndices.Select(i => String.Format(CultureInfo.InvariantCulture, @"[{0}: {1:0.##}]", i, this[i])))}]";
        }
    }
}
