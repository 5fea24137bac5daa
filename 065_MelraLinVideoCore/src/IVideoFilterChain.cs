using System;
using System.Diagnostics.CodeAnalysis;
using MelraLin.Utils.Types;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Core
{
    /// <summary>
    /// Implementations manage a chain of filters that transform a stream of IVideoFrame objects.
    /// Call Push() to submit each input frame, then TryReceive() to retrieve transformed frames.
    /// This decouples the caller from the filter implementation.
    /// </summary>
    public interface IVideoFilterChain : IDisposable
    {
        /// <summary>
        /// The media type of the frames that the decoder will output.
        /// </summary>
        ImageMediaType OutputMediaType { get; }

        /// <summary>
        /// The output time base of the filter chain.
        /// </summary>
        Rational OutputTimeBase { get; }

        /// <summary>
        /// Push an input frame into the filter chain for processing.
        /// Takes ownership of inputFrame (will dispose when done).
        /// </summary>
        /// <param name="inputFrame">The input frame to transform.</param>
        void Push(Ref<IVideoFrame> inputFrame);

        /// <summary>
        /// Receive the next processed frame from the filter chain.
        /// Returns true if a frame is available, false if none ready yet.
        /// </summary>
        /// <param name="outFrameRef">Receives the processed frame on success.</param>
        bool TryReceive([MaybeNullWhen(false)] out Ref<IVideoFrame>? outFrameRef);

        /// <summary>
        /// Reset the filter chain to its initial state.
        /// </summary>
        /// <param name="inputMediaType">The initial media type of our incoming frames.</param>
        /// <param name="inputTransforms">Any filters that the input video was encoded with.</param>
        /// <param name="outputFormats">Output formats</param>
        /// <returns>
        /// True if we have okay'ed the input media type and
        /// have configured the requested output formats.
        /// False if we don't support the input formats or
        /// the requested output formats.
        /// </returns>
        bool Configure(
            ImageMediaType inputMediaType,
            ImageProcessingTransforms inputTransforms,
            params ImageFormat[] outputFormats);

        /// <summary>
        /// Informs the chain of the texture pool capacity it should reserve.
        /// The default implementation does nothing.
        /// </summary>
        /// <param name="capacity">
        /// The pool capacity (# slots) the chain wants the reservation to grow to.
        /// </param>
        void ConfigureTexturePoolCapacity(int capacity) { }

        /// <summary>
        /// Whether this filter chain bakes the active colour calibration matrix
        /// into its output. When <c>true</c>, downstream consumers (the display presenter) must NOT
        /// re-apply the matrix at display time, otherwise the calibration would be applied twice.
        /// </summary>
        bool AppliesColorCorrectionMatrix => false;

        /// <summary>
        /// When non-null after a <see cref="Configure"/> failure, explains why the hardware decoder
        /// pool refused admission. Null for non-GPU-pool backends.
        /// </summary>
        string? DescribeDecoderRejects() => null;
    }
}
