/*
 * Tests reactive property helpers. ObservableProperty pushes its current value on subscribe and
 * after that only real changes. ObserveAsProperty follows the source's latest value,
 * CastToNonBlocking and Latest require a value to arrive during subscribe, and
 * ObservablePropertyNotNull rejects null. Recorder collects the pushed values and rethrows any
 * pushed error, so an error fails the test.
 */
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using Xunit;

namespace MotionCatalyst.Tests.MelraLinUtils
{
    public class ObservableHelperTests
    {
        private sealed class Recorder<T> : IObserver<T>
        {
            public readonly List<T> Values = new();
            public bool Completed;
            public void OnCompleted() => Completed = true;
            /// <summary>
            /// Rethrowing makes any error pushed to the recorder surface as a test failure.
            /// </summary>
            public void OnError(Exception error) => throw error;
            public void OnNext(T value) => Values.Add(value);
        }

        /// <summary>
        /// An observable that never pushes anything.
        /// </summary>
        private sealed class Silent<T> : IObservable<T>
        {
            /// <summary>
            /// Returns an unrelated disposable and never calls the observer, so a subscriber never
            /// receives anything.
            /// </summary>
            public IDisposable Subscribe(IObserver<T> observer) => new ObservableProperty<int>(0);
        }

        [Fact]
        public void Observable_property_gives_the_current_value_first_and_then_only_changes()
        {
            using var property = new ObservableProperty<int>(1);
            var recorder = new Recorder<int>();
            using (property.Subscribe(recorder))
            {
                // Setting 1 while the value is already 1, and setting 2 a second time, push
                // nothing; OnNext(3) sets the value like the setter, so the recorded sequence is
                // 1, 2, 3.
                property.Value = 1;
                property.Value = 2;
                property.Value = 2;
                property.OnNext(3);
            }

            Assert.Equal(new[] { 1, 2, 3 }, recorder.Values);
            Assert.Equal(3, property.Value);
        }

        [Fact]
        public void Observe_as_property_gives_each_subscriber_the_latest_value_at_once()
        {
            using var source = new ObservableProperty<string>("first");
            // The "initial" fallback never shows, because the source already holds "first" and
            // pushes it on subscribe.
            var asProperty = source.ObserveAsProperty("initial");

            Assert.Equal("first", asProperty.Latest());

            source.Value = "second";
            Assert.Equal("second", asProperty.Latest());
        }

        [Fact]
        public void A_non_blocking_observable_must_push_during_subscribe()
        {
            var nonBlocking = new Silent<int>().CastToNonBlocking();

            // Subscribe throws InvalidOperationException because Silent pushes no value
            // synchronously.
            Assert.Throws<InvalidOperationException>(() => nonBlocking.Subscribe(new Recorder<int>()));
            // Latest() on a source that pushes nothing synchronously has no value to give.
            Assert.Throws<InvalidOperationException>(() => new NonBlockingSource(new Silent<int>()).Latest());
        }

        /// <summary>
        /// Only delegates to the wrapped source, so the second assertion exercises the check made
        /// by Latest itself.
        /// </summary>
        private sealed class NonBlockingSource : INonBlockingObservable<int>
        {
            private readonly IObservable<int> _inner;
            public NonBlockingSource(IObservable<int> inner) => _inner = inner;
            public IDisposable Subscribe(IObserver<int> observer) => _inner.Subscribe(observer);
        }

        [Fact]
        public void Not_null_property_refuses_null_through_on_next()
        {
            using var property = new ObservablePropertyNotNull<string>("a");
            // A null through OnNext throws ArgumentNullException, while a non-null value is
            // accepted and becomes Value.
            Assert.Throws<ArgumentNullException>(() => property.OnNext(null));
            property.OnNext("b");
            Assert.Equal("b", property.Value);
        }
    }
}
