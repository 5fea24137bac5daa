/*
 * Checks how a hardware initializer, and a system built on one, responds to success, failure and
 * exceptions. ScriptedInitializer supplies a fixed sequence of results to the base class's
 * Initialize, AssertInitialized and Initialized. It also counts how many calls actually reached
 * InitializeInternal. TestSystem wraps such an initializer in a HardwareSystemBase so that
 * StartInitialization, the post-initialization hook and the IsAvailable stream can be observed.
 * Each test builds its own objects; only the logger set-up in the constructor is shared.
 */
using MelraLin.Collect.Core;
using MotionCatalyst.Logging;
using Xunit;

namespace MotionCatalyst.Tests.Collect.Core
{
    public class HardwareSystemInitializationTests
    {
        public HardwareSystemInitializationTests()
        {
            // A failed initialization logs through the Collect logger, which the program sets up at start; the first set-up wins.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        /// <summary>Answers each InitializeInternal call with the next of the given steps.</summary>
        private sealed class ScriptedInitializer : HardwareSystemInitializerBase
        {
            /// <summary>
            /// One result for each InitializeInternal call the test expects. A step receives the
            /// initializer so it can set an error before answering.
            /// </summary>
            private readonly Func<ScriptedInitializer, bool>[] _steps;

            public ScriptedInitializer(params Func<ScriptedInitializer, bool>[] steps) => _steps = steps;

            /// <summary>
            /// Counts the calls that reached InitializeInternal, which is how a test tells a
            /// forwarded call from one the base class answered itself.
            /// </summary>
            public int Runs { get; private set; }

            /// <summary>
            /// Sets the base class's Error, which AssertInitialized is shown to use as its
            /// exception message.
            /// </summary>
            public void Fail(string error) => Error = error;

            /// <summary>
            /// Runs++ is evaluated before the step is invoked, so a step that throws still moves
            /// the next call on to the following step; the exception test relies on that.
            /// </summary>
            protected override bool InitializeInternal() => _steps[Runs++](this);
        }

        private sealed class TestSystem : HardwareSystemBase<string, string, int>
        {
            private readonly IHardwareSystemInitializer _initializer;

            public TestSystem(IHardwareSystemInitializer initializer) : base("type") => _initializer = initializer;

            public int PostInitializations { get; private set; }

            /// <summary>
            /// Null is enough here because none of these tests reads the connectivity service.
            /// </summary>
            public override IHardwareSystemConnectivityService<string, string, int> ConnectivityService => null;

            public override IHardwareSystemInitializer Initializer => _initializer;

            /// <summary>
            /// Counts hook calls so a test can tell which starts reached post-initialization.
            /// </summary>
            protected override void OnPostInitialization() => PostInitializations++;
        }

        [Fact]
        public void A_successful_initialization_is_not_run_again()
        {
            var initializer = new ScriptedInitializer(_ => true);

            Assert.True(initializer.Initialize());
            Assert.True(initializer.Initialize());

            Assert.True(initializer.Initialized);
            // Two true answers but only one run: the second Initialize was answered from the
            // stored success.
            Assert.Equal(1, initializer.Runs);
        }

        [Fact]
        public void A_failed_initialization_is_retried_on_the_next_call()
        {
            var initializer = new ScriptedInitializer(_ => false, _ => true);

            Assert.False(initializer.Initialize());
            Assert.False(initializer.Initialized);

            Assert.True(initializer.Initialize());
            Assert.True(initializer.Initialized);
            // Runs is 2 because the failure stored nothing, so the second call ran step two.
            Assert.Equal(2, initializer.Runs);
        }

        [Fact]
        public void An_exception_while_initializing_counts_as_a_failure()
        {
            var initializer = new ScriptedInitializer(_ => throw new InvalidOperationException("driver missing"), _ => true);

            Assert.False(initializer.Initialize());
            Assert.False(initializer.Initialized);
            // The thrown exception does not leave Initialize, and the retry reaches the second
            // step.
            Assert.True(initializer.Initialize());
        }

        [Fact]
        public void AssertInitialized_throws_with_the_initializers_error_when_it_cannot_initialize()
        {
            var initializer = new ScriptedInitializer(i => { i.Fail("No driver installed"); return false; });

            var ex = Assert.Throws<HardwareSystemInitializerException>(() => initializer.AssertInitialized());

            Assert.Equal("No driver installed", ex.Message);
        }

        [Fact]
        public void AssertInitialized_does_not_initialize_an_initialized_system_again()
        {
            var initializer = new ScriptedInitializer(_ => true);
            initializer.Initialize();

            initializer.AssertInitialized();

            // AssertInitialized did not reach InitializeInternal, so it looks at the initialized
            // state before trying.
            Assert.Equal(1, initializer.Runs);
        }

        [Fact]
        public void Post_initialization_runs_after_each_successful_start_only()
        {
            var system = new TestSystem(new ScriptedInitializer(_ => false, _ => true));

            system.StartInitialization();
            // Step one answers false, so the hook is skipped.
            Assert.Equal(0, system.PostInitializations);

            system.StartInitialization();
            Assert.Equal(1, system.PostInitializations);

            // Initialize keeps answering true once it succeeded, so a further start runs it again.
            system.StartInitialization();
            Assert.Equal(2, system.PostInitializations);
        }

        [Fact]
        public void IsAvailable_gives_the_initialized_state_at_subscription()
        {
            var system = new TestSystem(new ScriptedInitializer(_ => true));
            bool? before = null, after = null;

            // Disposing at once keeps only the value given during Subscribe: false before the
            // start and true after it.
            using (system.IsAvailable.Subscribe(v => before = v)) { }
            system.StartInitialization();
            using (system.IsAvailable.Subscribe(v => after = v)) { }

            Assert.False(before);
            Assert.True(after);
        }
    }
}
