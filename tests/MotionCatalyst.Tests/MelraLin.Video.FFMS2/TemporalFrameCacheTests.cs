/*
 * Tests TemporalFrameCache, whose GetFrame(index) returns the current frame together with shared
 * images of its previous and next neighbours, decoding through a delegate. The Decoder test double
 * records every index it is asked for and keeps every Frame it creates. Tests can therefore check
 * both which decodes happened and which frames the cache disposed. The Get helper disposes the
 * three returned references and reduces them to indices, so each assertion reads as (current,
 * previous, next). Most tests fill the window at 5, clear the decode log, and then move to see
 * what the cache reuses.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Video.Core;
using MelraLin.Video.FFMS2;
using TelnoRen.Utilities.Ref;
using Xunit;

namespace MotionCatalyst.Tests.Video.FFMS2
{
    /// <summary>
    /// The three-frame window (previous, current, next source frame) that FFMS2 playback keeps for
    /// temporal filters: what it decodes on a repeat, a step forward or back, a jump, and without
    /// temporal context.
    /// </summary>
    public sealed class TemporalFrameCacheTests
    {
        /// <summary>
        /// Holds only the index of the frame it was shared from; the neighbour slots are
        /// NativeImage, so this index is how Get identifies them.
        /// </summary>
        private sealed class Image(int index) : NativeImage
        {
            public int Index { get; } = index;
            public override ImageMediaType MediaType => throw new NotSupportedException();
            public override bool IsDisposed => false;
            public override int Length => 0;
            public override NativeImageSize Size => default;
            public override void Dispose() { }
            public override NativeBuffer GetBuffer(int index) => throw new NotSupportedException();
            public override int GetLineSize(int index) => throw new NotSupportedException();
        }

        /// <summary>
        /// ShareImage returns a new Image with the same index on every call, and Dispose only sets
        /// IsDisposed, so tests can see a release without freeing anything.
        /// </summary>
        private sealed class Frame(int index) : IVideoFrame
        {
            public int Index { get; } = index;
            public bool IsDisposed { get; private set; }
            public void Dispose() => IsDisposed = true;
            public NativeImage Image => throw new NotSupportedException();
            public InterlaceOptions Interlaced => default;
            public ImageProcessingTransforms? ProcessingTransforms => null;
            public IVideoFrame Clone(TimeSpan offset) => throw new NotSupportedException();
            public Ref<NativeImage> ShareImage() => Ref.Own<NativeImage>(new Image(Index));
            public TimeSpan MediaTimeEnd => TimeSpan.Zero;
            public TimeSpan MediaTimeStart => TimeSpan.Zero;
            public ImageMediaType MediaType => throw new NotSupportedException();
            public bool Equals(IVideoFrame? other) => ReferenceEquals(this, other);
        }

        /// <summary>A file of frameCount frames; every decode is recorded.</summary>
        private sealed class Decoder(int frameCount)
        {
            public List<int> Decoded { get; } = [];
            public List<Frame> Frames { get; } = [];

            /// <summary>
            /// The index is logged before the range check, so out-of-range requests also appear in
            /// Decoded; for those, null is returned and no Frame is created.
            /// </summary>
            public Ref<IVideoFrame>? Decode(int index)
            {
                Decoded.Add(index);
                if (index < 0 || index >= frameCount) return null;
                var frame = new Frame(index);
                Frames.Add(frame);
                return Ref.Own<IVideoFrame>(frame);
            }
        }

        /// <summary>
        /// The current slot is cast to Frame and the neighbours to Image; disposing the returned
        /// references does not dispose frames the cache still holds, since frame 5 stays undisposed
        /// after the step-forward test.
        /// </summary>
        private static (int? Current, int? Prev, int? Next) Get(TemporalFrameCache cache, int index)
        {
            var (current, prev, next) = cache.GetFrame(index);
            // A using statement accepts a null resource, so a missing neighbour needs no special
            // case.
            using (current) using (prev) using (next)
            {
                return (((Frame?)current?.Value)?.Index, ((Image?)prev?.Value)?.Index, ((Image?)next?.Value)?.Index);
            }
        }

        [Fact]
        public void A_miss_decodes_the_frame_and_both_neighbours()
        {
            var decoder = new Decoder(100);
            using var cache = new TemporalFrameCache(decoder.Decode, needsTemporalContext: true);

            // On a miss the decodes run current first, then previous, then next, as the order of
            // Decoded shows.
            Assert.Equal((5, 4, 6), Get(cache, 5));
            Assert.Equal([5, 4, 6], decoder.Decoded);
        }

        [Fact]
        public void The_same_frame_again_decodes_nothing()
        {
            var decoder = new Decoder(100);
            using var cache = new TemporalFrameCache(decoder.Decode, needsTemporalContext: true);
            Get(cache, 5);
            // Clearing the log after the window is filled isolates the decodes caused by the next
            // call.
            decoder.Decoded.Clear();

            Assert.Equal((5, 4, 6), Get(cache, 5));
            Assert.Empty(decoder.Decoded);
        }

        [Fact]
        public void A_step_forward_slides_the_window_and_decodes_only_the_new_next_frame()
        {
            var decoder = new Decoder(100);
            using var cache = new TemporalFrameCache(decoder.Decode, needsTemporalContext: true);
            Get(cache, 5);
            decoder.Decoded.Clear();

            Assert.Equal((6, 5, 7), Get(cache, 6));
            // Frames 5 and 6 come from the window; only 7 is new.
            Assert.Equal([7], decoder.Decoded);
            // The old previous frame (4) dropped out of the window and was released.
            Assert.True(decoder.Frames.Single(f => f.Index == 4).IsDisposed);
            Assert.False(decoder.Frames.Single(f => f.Index == 5).IsDisposed);
        }

        [Fact]
        public void A_step_back_slides_the_window_and_decodes_only_the_new_previous_frame()
        {
            var decoder = new Decoder(100);
            using var cache = new TemporalFrameCache(decoder.Decode, needsTemporalContext: true);
            Get(cache, 5);
            decoder.Decoded.Clear();

            Assert.Equal((4, 3, 5), Get(cache, 4));
            // This mirrors the step forward: 4 and 5 are reused, and 6 leaves the window and is
            // disposed.
            Assert.Equal([3], decoder.Decoded);
            Assert.True(decoder.Frames.Single(f => f.Index == 6).IsDisposed);
        }

        [Fact]
        public void A_jump_releases_the_old_window_and_decodes_a_new_one()
        {
            var decoder = new Decoder(100);
            using var cache = new TemporalFrameCache(decoder.Decode, needsTemporalContext: true);
            Get(cache, 5);
            decoder.Decoded.Clear();

            Assert.Equal((20, 19, 21), Get(cache, 20));
            Assert.Equal([20, 19, 21], decoder.Decoded);
            // Indices 4 to 6 select the whole old window, and every one of those frames must be
            // disposed after the jump.
            Assert.All(decoder.Frames.Where(f => f.Index is >= 4 and <= 6), f => Assert.True(f.IsDisposed));
        }

        [Fact]
        public void At_the_edges_of_the_file_the_missing_neighbours_are_null()
        {
            var decoder = new Decoder(10);
            using var cache = new TemporalFrameCache(decoder.Decode, needsTemporalContext: true);

            // Frame 0 has no previous frame, and none is asked for.
            Assert.Equal((0, null, 1), Get(cache, 0));
            Assert.Equal([0, 1], decoder.Decoded);

            // Past the last frame the decoder returns nothing.
            Assert.Equal((9, 8, null), Get(cache, 9));
        }

        [Fact]
        public void A_frame_that_does_not_decode_is_null_and_its_neighbours_are_not_decoded()
        {
            var decoder = new Decoder(10);
            using var cache = new TemporalFrameCache(decoder.Decode, needsTemporalContext: true);

            // Frame 50 is past a 10-frame file; after its null result neither 49 nor 51 is
            // requested, so Decoded holds only 50.
            Assert.Equal((null, null, null), Get(cache, 50));
            Assert.Equal([50], decoder.Decoded);
        }

        [Fact]
        public void Without_temporal_context_only_the_frame_itself_is_decoded()
        {
            var decoder = new Decoder(100);
            using var cache = new TemporalFrameCache(decoder.Decode, needsTemporalContext: false);

            // Without context, neighbours are always null here, and stepping from 5 to 6 decodes
            // only 6, because no window of neighbours is kept.
            Assert.Equal((5, null, null), Get(cache, 5));
            Assert.Equal((6, null, null), Get(cache, 6));
            Assert.Equal([5, 6], decoder.Decoded);
        }
    }
}
