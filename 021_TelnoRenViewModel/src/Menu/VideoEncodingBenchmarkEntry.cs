/*
 * Describes one video-encoding benchmark case: an encoder profile run by several concurrent
 * encodes over a shared set of prepared frames. Run reports throughput as frames per second based
 * on the slowest encode. The entry owns the frames and releases them in Dispose.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Video.Core;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu;

public sealed class VideoEncodingBenchmarkEntry : IDisposable
{
    private readonly int _concurrency;

    private readonly int _fps;

    private readonly RefArray<IVideoFrame> _frames;

    private readonly int _seconds;

    private readonly IVideoEncoderPerformanceTester _videoEncoderPerformanceTester;

    public VideoEncodingBenchmarkEntry(
        IVideoEncoderPerformanceTester videoEncoderPerformanceTester,
        IVideoEncoderProfile profile, 
        int concurrency,
        int seconds,
        int fps)
    {
        _videoEncoderPerformanceTester = videoEncoderPerformanceTester ??
                                         throw new ArgumentNullException(nameof(videoEncoderPerformanceTester));
        _concurrency = concurrency;
        Profile = profile ?? throw new ArgumentNullException(nameof(profile));
        _seconds = seconds;
        _fps = fps;
        // A frame width of exactly 1920 selects the HD category label; any other width selects the
        // plain one.
        bool isHd = _videoEncoderPerformanceTester.MediaType.Size.Width == 1920;
        var stringCategory = isHd ? "Settings.VideoCapture.PerfCategoryCamHD" : "Settings.VideoCapture.PerfCategoryCam";
        Category = Loc.Service.GetFormattedString(stringCategory, concurrency);
        // Frames are fetched once here and shared by every concurrent encode in Run; Dispose
        // releases them.
        _frames = _videoEncoderPerformanceTester.GetFrames();
    }

    public string Category { get; }

    public IVideoEncoderProfile Profile { get; }

    public VideoEncodingBenchmarkResult Results { get; private set; }

    public void Dispose()
    {
        foreach (var frame in _frames) frame.Dispose();
    }

    public async Task<VideoEncodingBenchmarkResult> Run(IProgress<double> subProgress,
        CancellationToken ct = default)
    {
        // Starts all encodes at once, all sharing the same frames, progress reporter and
        // cancellation token. ToArray forces every task to start before the await.
        var encodeTasks = Enumerable.Range(0, _concurrency)
            .Select(_ => _videoEncoderPerformanceTester.Encode(_frames, Profile, subProgress, ct))
            .ToArray();

        // If any encode faults or is cancelled, this rethrows and Results keeps its previous
        // value.
        await Task.WhenAll(encodeTasks);

        // Takes the longest elapsed time, because the run only ends when the slowest concurrent
        // encode finishes.
        var maxElapsed = encodeTasks.Select(v => v.Result).Max();

        // Throughput uses seconds times fps as the frame count, for example 10 s at 30 fps is 300
        // frames; if the slowest encode took 5 s, the result is 60 frames per second.
        var frames = _seconds * _fps;
        Results = new VideoEncodingBenchmarkResult(Category, Profile, frames / maxElapsed.TotalSeconds);
        return Results;
    }
}
