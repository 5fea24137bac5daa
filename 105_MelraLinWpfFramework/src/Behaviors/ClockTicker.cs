/*
 * Keeps a local DateTime and a short time string current as bindable dependency properties while
 * EnableTicker is true. Changing EnableTicker runs ToggleEnableTicker, which under a lock creates
 * or drops a ClockDispatcherTimer and refreshes both values at once. The timer re-arms itself on
 * each tick for the next whole UTC minute, and each tick reaches UpdateTime through a weak event
 * subscription.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using MelraLin.WpfFramework.Helpers;

namespace MelraLin.WpfFramework.Behaviors
{
    /// <summary>
    /// Fictitious Dependency Object for periodic time ticks
    /// </summary>
    public sealed class ClockTicker : FrameworkElement
    {
        public static readonly DependencyProperty DateTimeProperty = For<ClockTicker>.Register(v => v.DateTime);
        /// <summary>
        /// Shown until the first UpdateTime call replaces it.
        /// </summary>
        public static readonly DependencyProperty ShortTimeProperty = For<ClockTicker>.Register(v => v.ShortTime, "12:00 AM");
        /// <summary>
        /// Defaults to false, so no timer exists until true is set.
        /// </summary>
        public static readonly DependencyProperty EnableTickerProperty = For<ClockTicker>.Register(v => v.EnableTicker, false, PropertyChangedCallback);

        private readonly System.Threading.Lock _syncRoot = new();
        private ClockDispatcherTimer?                  _timer;
        /// <summary>
        /// Tracks whether the timer is running, so a repeated enable or disable returns early
        /// instead of starting twice or removing a handler that was never added.
        /// </summary>
        private bool                                _enabled;

        public DateTime DateTime
        {
            get
            {
                object value = this.GetValue(ClockTicker.DateTimeProperty) ?? default(DateTime);
                return (DateTime)value;
            }
            set { this.SetValue(ClockTicker.DateTimeProperty, value); }
        }

        public bool EnableTicker
        {
            get
            {
                object value = this.GetValue(ClockTicker.EnableTickerProperty) ?? false;
                return (bool)value;
            }
            set { this.SetValue(ClockTicker.EnableTickerProperty, value); }
        }

        public string ShortTime
        {
            get { return (string)this.GetValue(ClockTicker.ShortTimeProperty); }
            set { this.SetValue(ShortTimeProperty, value); }
        }

        private static void PropertyChangedCallback(DependencyObject                 dependencyObject,
                                                    DependencyPropertyChangedEventArgs<bool> dependencyPropertyChangedEventArgs)
        {
            (dependencyObject as ClockTicker)?.ToggleEnableTicker(dependencyPropertyChangedEventArgs.NewValue);
        }

        private void TimerOnTick(object? sender, EventArgs args) { UpdateTime(); }

        private void ToggleEnableTicker(bool enable)
        {
            // Holds the lock across the check and the timer creation so they act as one step.
            using var _ = _syncRoot.EnterScope();

            if (enable)
            {
                if (_enabled)
                {
                    return;
                }

                if (_timer is null)
                {
                    _timer = new ClockDispatcherTimer();
                    // The weak event manager keeps the timer's Tick event from holding this
                    // element alive.
                    WeakEventManager<ClockDispatcherTimer, EventArgs>.AddHandler(_timer, nameof(ClockDispatcherTimer.Tick), TimerOnTick);
                }

                _timer.Start();
                _enabled = true;
                // Refreshes at once; otherwise both values would stay stale until the next minute
                // boundary, up to sixty seconds away.
                UpdateTime();
            }
            else
            {
                if (!_enabled)
                {
                    return;
                }

                if (_timer is not null)
                {
                    WeakEventManager<ClockDispatcherTimer, EventArgs>.RemoveHandler(_timer, nameof(ClockDispatcherTimer.Tick), TimerOnTick);
                    _timer.Stop();
                }

                // Dropping the timer means the next enable builds a new one and subscribes again.
                _timer   = null;
                _enabled = false;
            }
        }

        private void UpdateTime()
        {
            DateTime  = DateTime.Now;
            // Reads the property that was just set, so both values come from the same instant; the
            // text follows the current culture's short time format.
            ShortTime = DateTime.ToShortTimeString();
        }

        public sealed class ClockDispatcherTimer
        {
            private readonly DispatcherTimer _timer;

            public ClockDispatcherTimer()
            {
                _timer       = new DispatcherTimer();
                _timer.Tick += OnTimerTick;
            }

            public event EventHandler? Tick;

            /// <summary>
            /// Truncates the current UTC time to its minute and adds one minute. At 10:15:42.3,
            /// 42.3 s is removed to give 10:15:00, then 10:16:00, so the interval is about 17.7 s.
            /// </summary>
            TimeSpan GetTimerInterval()
            {
                DateTime  utcNow      = DateTime.UtcNow;
                // 600,000,000 ticks of 100 ns each is 60 seconds.
                TimeSpan  secsToAdd   = new(600000000L);
                long      ticks       = utcNow.Ticks % secsToAdd.Ticks;
                var       next        = utcNow.AddTicks(-ticks).AddMinutes(1);
                TimeSpan  interval    = next - DateTime.UtcNow;

                // A gap that is zero or negative falls back to one full minute, so the timer never
                // gets a non-positive interval.
                return interval <= TimeSpan.Zero ? TimeSpan.FromMinutes(1) : interval;
            }

            private void OnTimerTick(object? sender, EventArgs e)
            {
                // Re-arms before raising Tick, so each wait is measured to the next boundary and
                // small delays do not add up.
                _timer.Interval = GetTimerInterval();
                Tick?.Invoke(this, EventArgs.Empty);
            }

            public void Start()
            {
                _timer.Interval = GetTimerInterval();
                _timer.Start();
            }

            public void Stop() { _timer.Stop(); }
        }
    }
}
