/*
 * Benchmarks video encoding: generates test images, hands out the frames, and times an encode of
 * those frames with a given profile. The encode reports progress and honours cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Video.Core;
using TelnoRen.Utilities.Ref;

namespace TelnoRen.Model.Interfaces;

public interface IVideoEncoderPerformanceTester : IDisposable
{
    ImageMediaType MediaType { get; }
    Task<TimeSpan> Encode(RefArray<IVideoFrame> frames, IVideoEncoderProfile encoderOptions, IProgress<double> progress, CancellationToken ct);
    Task GenerateImages(CancellationToken ct);
    RefArray<IVideoFrame> GetFrames();
}
