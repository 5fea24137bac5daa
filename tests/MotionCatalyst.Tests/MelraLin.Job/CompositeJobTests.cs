using System.Collections.Concurrent;
using MelraLin.Job;
using MelraLin.Job.BaseJob;
using MelraLin.Job.CompositeJob;
using Xunit;

namespace MotionCatalyst.Tests.MelraLinJob
{
    public class CompositeJobTests
    {
        private sealed class StepJob : BaseJob<int>
        {
            private readonly int _value;
            private readonly ConcurrentQueue<int> _log;
            private readonly Func<Task> _work;

            public StepJob(int value, ConcurrentQueue<int> log, Func<Task> work = null)
            {
                _value = value;
                _log = log;
                _work = work;
            }

            protected override async Task<int> DoWork(CancellationToken cancellationToken = default)
            {
                // The work runs before the log entry, so the log records the order in which the
                // children finished.
                if (_work != null) await _work();
                cancellationToken.ThrowIfCancellationRequested();
                _log.Enqueue(_value);
                return _value;
            }
        }

        private sealed class SumJob : BaseCompositeProgressJob<int, int>
        {
            private readonly IReadOnlyList<StepJob> _children;

            public SumJob(IReadOnlyList<StepJob> children, JobsExecutionStrategyBase strategy = null)
                : base(new Progress<int>(), strategy)
            {
                _children = children;
            }

            protected override IEnumerable<IJob> GenerateChildJobs(CancellationToken cancellationToken = default) => _children;

            /// <summary>
            /// The sum of the children's results: children 1..4 give 10, and 1..3 give 6.
            /// </summary>
            protected override int GetReturnValue() => _children.Sum(c => c.WaitTask.Result);
        }

        [Fact]
        public async Task Sequential_composite_runs_children_in_order_and_returns_their_result()
        {
            var log = new ConcurrentQueue<int>();
            // The delays are 20, 15, 10 and 5 ms, so later children are faster. The log stays in
            // order only if each child waits for the one before.
            var children = Enumerable.Range(1, 4).Select(i => new StepJob(i, log, () => Task.Delay(5 * (5 - i)))).ToList();
            // No strategy is given, which is the sequential case.
            var job = new SumJob(children);
            var states = new List<JobState>();
            job.StateChanged += states.Add;

            var result = await job.Start();

            Assert.Equal(10, result);
            Assert.Equal(new[] { 1, 2, 3, 4 }, log);
            Assert.Equal(JobState.Done, job.State);
            // Only Started and Done are raised, with nothing in between.
            Assert.Equal(new[] { JobState.Started, JobState.Done }, states);
            Assert.All(children, c => Assert.Equal(JobState.Done, c.State));
        }

        [Fact]
        public async Task Parallel_composite_starts_every_child_before_any_finishes()
        {
            var log = new ConcurrentQueue<int>();
            var gate = new TaskCompletionSource();
            var started = 0;
            var children = Enumerable.Range(1, 3)
                                     .Select(i => new StepJob(i, log, async () => { Interlocked.Increment(ref started); await gate.Task; }))
                                     .ToList();
            var job = new SumJob(children, new JobsExecutionStrategyParallel());

            var run = job.Start();
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (Volatile.Read(ref started) < 3 && DateTime.UtcNow < deadline) await Task.Delay(5);
            Assert.Equal(3, Volatile.Read(ref started));
            // Nothing is logged yet, because every child is still held at the gate.
            Assert.Empty(log);

            gate.SetResult();
            Assert.Equal(6, await run);
        }

        [Fact]
        public async Task A_job_runs_once()
        {
            var job = new StepJob(7, new ConcurrentQueue<int>());

            Assert.Equal(7, await job.Start());
            // A second Start throws a plain Exception.
            var again = await Assert.ThrowsAsync<Exception>(() => job.Start());
            Assert.Equal("Job already started", again.Message);
        }

        [Fact]
        public async Task A_failing_child_faults_the_composite_and_stops_the_sequence()
        {
            var log = new ConcurrentQueue<int>();
            var children = new List<StepJob>
            {
                new StepJob(1, log),
                new StepJob(2, log, () => throw new InvalidOperationException("child failed")),
                new StepJob(3, log),
            };
            var job = new SumJob(children);

            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => job.Start());

            Assert.Equal("child failed", error.Message);
            Assert.True(job.WaitTask.IsFaulted);
            // Child 2 threw before logging, and child 3 was never started.
            Assert.Equal(new[] { 1 }, log);
            Assert.Equal(JobState.NotStarted, children[2].State);
        }

        [Fact]
        public async Task A_job_cancelled_while_working_ends_cancelled()
        {
            var job = new CancellingJob();

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => job.Start());
            Assert.True(job.WaitTask.IsCanceled);
            // The job reaches Done while its task ends as cancelled.
            Assert.Equal(JobState.Done, job.State);
        }

        [Fact]
        public async Task A_job_cancelled_before_start_ends_cancelled()
        {
            var job = new StepJob(1, new ConcurrentQueue<int>());
            // The job is cancelled before Start.
            job.CancellationTokenSource.Cancel();

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => job.Start());
            Assert.True(job.WaitTask.IsCanceled);
            Assert.Equal(JobState.Done, job.State);
        }

        private sealed class CancellingJob : BaseJob<int>
        {
            protected override Task<int> DoWork(CancellationToken cancellationToken = default)
            {
                // Cancelling the job's own source reaches the token its work was given.
                CancellationTokenSource.Cancel();
                cancellationToken.ThrowIfCancellationRequested();
                return Task.FromResult(1);
            }
        }

        [Fact]
        public void Collator_combines_the_latest_progress_of_every_job()
        {
            var reported = new List<double>();
            var sink = new SyncProgress<double>(reported.Add);
            // The combine step averages the latest value reported for each key.
            var collator = new JobProgressCollator<double, double>(sink, all => all.Values.Average());

            IProgress<double> a = collator.CreateProgress("a");
            IProgress<double> b = collator.CreateProgress("b");
            a.Report(1.0);
            // (1.0 + 0.5) / 2 = 0.75.
            b.Report(0.5);

            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (reported.Count < 2 && DateTime.UtcNow < deadline) Thread.Sleep(5);
            Assert.Contains(0.75, reported);
        }

        private sealed class SyncProgress<T> : IProgress<T>
        {
            private readonly Action<T> _action;
            public SyncProgress(Action<T> action) => _action = action;
            /// <summary>
            /// List&lt;T&gt; is not thread-safe, so reports are serialized.
            /// </summary>
            public void Report(T value) { lock (this) _action(value); }
        }
    }
}
