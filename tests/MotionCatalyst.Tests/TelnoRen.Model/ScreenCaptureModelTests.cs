/*
 * Drives ScreenCaptureModel through a fake factory whose services log each call by name, can fail
 * on start, and can report a failure later through a subject the test pushes on. Each test then
 * checks the published states, ErrorException and whether the service was disposed. xUnit builds a
 * new instance for every test, so each test has its own factory and Created list. The expected
 * sequences begin with the state current when Record subscribed, NotCapturing or Started, so State
 * hands a new subscriber its current value.
 */
using System.Reactive.Subjects;
using MelraLin.Video.ScreenCapture;
using MotionCatalyst.Logging;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenModel;

/// <summary>
/// The lesson screen capture's state machine (077 ScreenCaptureModel) over a recording the test supplies through
/// the pipeline seam (IScreenCaptureServiceFactory): the state sequence of a recording, a failed start, a failure
/// while recording, and which pause/resume/start calls fit which state.
/// </summary>
public sealed class ScreenCaptureModelTests
{
    static ScreenCaptureModelTests()
    {
        // The static constructor runs once for this class. The IsInitialized check keeps a logger
        // that another test class has already set up.
        if (!Log.IsInitialized) Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
    }

    private readonly FakeFactory _factory = new();

    /// <summary>
    /// The fake service never reads these arguments, so a default monitor handle and a temp file
    /// name are enough; nothing is written to that file.
    /// </summary>
    private static StartArgs Args() =>
        new(null, MelraLin.Win32.InteropHelpers.Monitor.FromHandle(default), new FileInfo(Path.Combine(Path.GetTempPath(), "sc_test.mp4")));

    /// <summary>
    /// Returns a live list that every later state change appends to, so call it before the
    /// operations whose states should be captured.
    /// </summary>
    private static List<ScreenCaptureState> Record(ScreenCaptureModel model)
    {
        var states = new List<ScreenCaptureState>();
        model.State.Subscribe(states.Add);
        return states;
    }

    [Fact]
    public async Task A_recording_goes_from_starting_to_not_capturing_and_its_file_is_finished_on_stop()
    {
        using var model = new ScreenCaptureModel(_factory);
        var states = Record(model);

        await model.StartAsync(Args());
        await model.StopAsync();

        // Stopping goes through Stopping and Stopped and settles back at NotCapturing, the same
        // state the sequence began with.
        Assert.Equal(
            [ScreenCaptureState.NotCapturing, ScreenCaptureState.Starting, ScreenCaptureState.Started, ScreenCaptureState.Stopping,
             ScreenCaptureState.Stopped, ScreenCaptureState.NotCapturing], states);
        // One StartAsync made exactly one service through the factory.
        var service = Assert.Single(_factory.Created);
        Assert.Equal(["Start", "Stop"], service.Calls);
        Assert.True(service.Disposed);
    }

    [Fact]
    public async Task A_failed_start_publishes_Error_with_its_reason_and_the_next_start_records_again()
    {
        using var model = new ScreenCaptureModel(_factory);
        var reason = new InvalidOperationException("no screen");
        // Create consumes NextStartFailure, so only the next service fails and any later one
        // starts normally.
        _factory.NextStartFailure = reason;

        // The model rethrows the service's own exception object, not a wrapper, as the Assert.Same
        // on the next line shows.
        var thrown = await Assert.ThrowsAsync<InvalidOperationException>(() => model.StartAsync(Args()));

        Assert.Same(reason, thrown);
        Assert.Equal(ScreenCaptureState.Error, model.State.Value);
        Assert.Same(reason, model.ErrorException);
        Assert.True(_factory.Created[0].Disposed);

        // The second Create gets no failure, so this start succeeds; the model leaves Error and
        // clears ErrorException.
        await model.StartAsync(Args());
        Assert.Equal(ScreenCaptureState.Started, model.State.Value);
        Assert.Null(model.ErrorException);
    }

    [Fact]
    public async Task A_failure_while_recording_ends_the_recording_with_Error_and_stop_then_has_nothing_to_stop()
    {
        using var model = new ScreenCaptureModel(_factory);
        await model.StartAsync(Args());
        var service = _factory.Created[0];
        var reason = new IOException("disk full");

        // Simulates the pipeline reporting an error mid-recording. The asserts that follow run
        // without awaiting anything, so the model must react synchronously inside OnNext.
        service.Failed.OnNext(reason);

        Assert.Equal(ScreenCaptureState.Error, model.State.Value);
        Assert.Same(reason, model.ErrorException);
        Assert.True(service.Disposed);

        // The failed service is already disposed, so StopAsync does not call Stop on it and the
        // state stays Error.
        await model.StopAsync();
        Assert.Equal(["Start"], service.Calls);
        Assert.Equal(ScreenCaptureState.Error, model.State.Value);
    }

    [Fact]
    public async Task Pause_resume_and_start_act_only_in_the_states_they_fit()
    {
        using var model = new ScreenCaptureModel(_factory);

        await model.PauseAsync(); // nothing records
        await model.StartAsync(Args());
        await model.ResumeAsync(); // not paused
        await model.StartAsync(Args()); // already recording: no second recording
        // Subscribing only now leaves the ignored calls and the start out of the list; its first
        // entry is the current Started.
        var states = Record(model);
        await model.PauseAsync();
        await model.PauseAsync(); // already paused
        await model.ResumeAsync();

        var service = Assert.Single(_factory.Created);
        // The calls made in an unfitting state never reach the service, and the second start did
        // not create another one.
        Assert.Equal(["Start", "Pause", "Resume"], service.Calls);
        Assert.Equal(
            [ScreenCaptureState.Started, ScreenCaptureState.Pausing, ScreenCaptureState.Paused, ScreenCaptureState.Started], states);
    }

    /// <summary>
    /// Create hands out a new FakeService on each call, adds it to Created and uses
    /// NextStartFailure once.
    /// </summary>
    private sealed class FakeFactory : IScreenCaptureServiceFactory
    {
        public List<FakeService> Created { get; } = new();

        public Exception? NextStartFailure { get; set; }

        public string FileExtension => ".mp4";

        public string VideoCodecName => "mpeg4";

        public IScreenCaptureService Create()
        {
            var service = new FakeService(NextStartFailure);
            NextStartFailure = null;
            Created.Add(service);
            return service;
        }
    }

    /// <summary>
    /// Records each call name in order, fails StartAsync when it was built with an exception, and
    /// exposes Failed as a subject so tests can push failures. Duration and ScreenAvailability
    /// never emit.
    /// </summary>
    private sealed class FakeService(Exception? startFailure) : IScreenCaptureService
    {
        public List<string> Calls { get; } = new();

        public Subject<Exception> Failed { get; } = new();

        public bool Disposed { get; private set; }

        /// <summary>
        /// The explicit implementation gives the model the observable view of the same subject the
        /// test pushes on.
        /// </summary>
        IObservable<Exception> IScreenCaptureService.Failed => Failed;

        public IObservable<TimeSpan> Duration { get; } = new Subject<TimeSpan>();

        public IObservable<ScreenCaptureAvailability> ScreenAvailability { get; } = new Subject<ScreenCaptureAvailability>();

        public Task StartAsync(StartArgs args)
        {
            Calls.Add("Start");
            // A faulted task, not a synchronous throw, so the failure surfaces when the model
            // awaits the start.
            return startFailure is null ? Task.CompletedTask : Task.FromException(startFailure);
        }

        public Task PauseAsync() { Calls.Add("Pause"); return Task.CompletedTask; }

        public Task ResumeAsync() { Calls.Add("Resume"); return Task.CompletedTask; }

        public Task StopAsync() { Calls.Add("Stop"); return Task.CompletedTask; }

        /// <summary>
        /// Only sets the flag that the tests assert on.
        /// </summary>
        public void Dispose() => Disposed = true;
    }
}
