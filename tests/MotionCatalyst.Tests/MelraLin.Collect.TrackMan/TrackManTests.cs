/*
 * Tests of the TrackMan launch-monitor code. The parser turns XML launch and stroke messages into
 * data objects, and an end-to-end test runs a real ConnectivityService and receiver against a TCP
 * listener on loopback. The end-to-end test accepts every incoming connection on a background
 * task. It polls until the service lists the device and until two connections exist, then writes
 * each message to all connections and waits on events the receiver raises. The list of accepted
 * clients is shared between the accept task, Send and cleanup, and those three lock the list while
 * they use it.
 */
using System.Net;
using System.Net.Sockets;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Text;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.TrackMan;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using Xunit;

namespace MotionCatalyst.Tests.Collect.TrackMan
{
    /// <summary>
    /// TrackMan launch monitor: its XML messages turned into shot data, and a receiver found and
    /// connected through the custom-address setting pointed at a listener on this machine.
    /// </summary>
    public class TrackManTests
    {
        static TrackManTests()
        {
            // Parser and receiver log through the Collect logger, which the program sets up at start.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        /// <summary>
        /// One message with nine launch values. Units sit in Unit attributes, and the tests expect
        /// the numbers as written; for example, a club speed of 44.7 in meters per second reads
        /// back as 44.7.
        /// </summary>
        private const string LaunchData =
            "<LaunchData>" +
            "<ClubSpeed Unit=\"meter per second\">44.7</ClubSpeed>" +
            "<BallSpeed Unit=\"meter per second\">66.5</BallSpeed>" +
            "<SmashFactor>1.49</SmashFactor>" +
            "<BallHorizontalAngle Unit=\"degree\">-1.25</BallHorizontalAngle>" +
            "<BallVerticalAngle Unit=\"degree\">12.5</BallVerticalAngle>" +
            "<SpinRate Unit=\"rpm\">6984.05</SpinRate>" +
            "<SpinAxisHorizontal Unit=\"degree\">-6.1</SpinAxisHorizontal>" +
            "<SpinAxisVertical Unit=\"degree\">79.2</SpinAxisVertical>" +
            "<AttackAngle Unit=\"degree\">-1.4</AttackAngle>" +
            "</LaunchData>";

        [Fact]
        public void Launch_data_message_gives_ball_speed_spin_and_launch_angles()
        {
            var launch = new TrackManDataParser().ParseLaunchData(LaunchData);

            // Each element lands in the property of the same name.
            Assert.Equal(44.7, launch.ClubSpeed);
            Assert.Equal(66.5, launch.BallSpeed);
            Assert.Equal(1.49, launch.SmashFactor);
            Assert.Equal(12.5, launch.BallVerticalAngle);
            Assert.Equal(-1.25, launch.BallHorizontalAngle);
            Assert.Equal(6984.05, launch.SpinRate);
            Assert.Equal(-6.1, launch.SpinAxisHorizontal);
            Assert.Equal(79.2, launch.SpinAxisVertical);
            Assert.Equal(-1.4, launch.AttackAngle);
            // Elements the message leaves out stay unset.
            Assert.Null(launch.DynamicLoft);
        }

        [Fact]
        public void Stroke_message_carries_its_launch_data_and_each_landing_section()
        {
            var stroke = new TrackManDataParser().ParseStrokeData(
                "<StrokeData>" + LaunchData +
                "<LandingDataFlatImpact><Valid>true</Valid><Time Unit=\"s\">5.95</Time><Carry Unit=\"Yard\">229.2</Carry><Side Unit=\"Yard\">-12.1</Side></LandingDataFlatImpact>" +
                "<LandingDataTotal><Valid>False</Valid><Carry Unit=\"Yard\">251</Carry></LandingDataTotal>" +
                "</StrokeData>");

            Assert.Equal(66.5, stroke.LaunchData.BallSpeed);
            // Flat impact has Valid "true" and total has Valid "False", and both parse. Carry maps
            // to ForwardDistance and Side maps to SideDistance.
            Assert.True(stroke.LandingFlatImpact.Valid);
            Assert.Equal(5.95, stroke.LandingFlatImpact.Time);
            Assert.Equal(229.2, stroke.LandingFlatImpact.ForwardDistance);
            Assert.Equal(-12.1, stroke.LandingFlatImpact.SideDistance);
            Assert.False(stroke.LandingTotal.Valid);
            Assert.Equal(251, stroke.LandingTotal.ForwardDistance);
            // The message has no last-measured landing section, so that property stays null.
            Assert.Null(stroke.LandingLastMeasured);
        }

        [Fact]
        public void Receiver_found_at_the_custom_address_reads_launch_data_from_the_monitor()
        {
            // Port 0 lets the OS pick a free port, which is read back from the bound endpoint
            // below.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var accepted = new List<TcpClient>();
            using var stop = new CancellationTokenSource();
            // Accepting starts before the service exists, so both the search's test connection and
            // the receiver's connection are caught.
            var server = AcceptAll(listener, accepted, stop.Token);

            // The setting points the search at this machine only (never at the monitor's fixed addresses).
            var settings = new HardwareSettings();
            settings.LaunchMonitor.UseCustomTrackmanAddress = true;
            settings.LaunchMonitor.CustomTrackmanIP = "127.0.0.1";
            settings.LaunchMonitor.CustomTrackmanPort = port;

            // AlwaysSearch signals true at once, and PoolSchedulers run the service's work on the
            // thread pool. That is why the test polls and waits rather than checking directly.
            using var service = new ConnectivityService(settings, new AlwaysSearch(), new PoolSchedulers());
            ILaunchMonitorReceiver receiver = null;
            try
            {
                var id = WaitFor(() => service.Devices.Items.FirstOrDefault());
                // The identifier is the custom address written as ip:port.
                Assert.Equal(new LaunchMonitorIdentifier($"127.0.0.1:{port}", LaunchMonitorTypeEnum.TrackMan), id);

                receiver = service.TryCreateReceiver(id);
                using var launchData = new ManualResetEventSlim();
                using var tracker = new ManualResetEventSlim();
                // The handlers set events so the test thread can block until each message has been
                // handled.
                receiver.OnLaunchData += launchData.Set;
                receiver.OnTrackerStateChanged += tracker.Set;
                receiver.Connect();

                // Every connection so far gets the messages; the search's own test connection is already closed.
                WaitFor(() => accepted.Count >= 2 ? accepted : null);
                Send(accepted, LaunchData);
                // Each wait is bounded at 10 s, so a lost message fails the test instead of
                // hanging it.
                Assert.True(launchData.Wait(TimeSpan.FromSeconds(10)));
                Send(accepted, "<TrackerState>Tracking</TrackerState>");
                Assert.True(tracker.Wait(TimeSpan.FromSeconds(10)));

                Assert.Equal(66.5, receiver.LaunchData.BallSpeed);
                Assert.Equal(6984.05, receiver.LaunchData.SpinRate);
                Assert.Equal("Tracking", receiver.TrackerState.StateString);
            }
            finally
            {
                // Cleanup order: the receiver goes first. Then the accept loop is cancelled and
                // the listener stopped, the clients are disposed under the same lock the accept
                // loop uses, and finally the accept task gets up to 5 s to end.
                receiver?.Dispose();
                stop.Cancel();
                listener.Stop();
                lock (accepted)
                {
                    accepted.ForEach(c => c.Dispose());
                }
                server.Wait(TimeSpan.FromSeconds(5));
            }
        }

        /// <summary>
        /// Accepts clients until the token is cancelled. An exception is swallowed only when
        /// cancellation was requested, so any other accept failure faults the task, and the
        /// cleanup's Wait then throws it.
        /// </summary>
        private static Task AcceptAll(TcpListener listener, List<TcpClient> accepted, CancellationToken token) => Task.Run(async () =>
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    var client = await listener.AcceptTcpClientAsync(token);
                    // Locked because Send and the cleanup walk the same list from the test thread.
                    lock (accepted)
                    {
                        accepted.Add(client);
                    }
                }
            }
            catch (Exception) when (token.IsCancellationRequested)
            {
            }
        });

        /// <summary>
        /// Writes the message as UTF-8 to every accepted client, with nothing added before or after
        /// it.
        /// </summary>
        private static void Send(List<TcpClient> clients, string message)
        {
            var bytes = Encoding.UTF8.GetBytes(message);
            lock (clients)
            {
                foreach (var client in clients)
                {
                    try
                    {
                        client.GetStream().Write(bytes, 0, bytes.Length);
                    }
                    catch (Exception)
                    {
                        // The search's test connection is closed by its side.
                    }
                }
            }
        }

        /// <summary>
        /// Polls the probe every 50 ms for up to 15 s of wall-clock time and returns its first
        /// non-null answer; the class constraint lets null mean "not yet". After the deadline it
        /// throws TimeoutException.
        /// </summary>
        private static T WaitFor<T>(Func<T> probe) where T : class
        {
            var until = DateTime.UtcNow.AddSeconds(15);
            while (DateTime.UtcNow < until)
            {
                var value = probe();
                if (value != null)
                {
                    return value;
                }

                Thread.Sleep(50);
            }

            throw new TimeoutException("Nothing came within 15 s.");
        }

        /// <summary>
        /// Search switch that is always on: the BehaviorSubject hands true to each subscriber as
        /// soon as it subscribes. TryConnect returns an empty handle and does nothing with the
        /// receiver.
        /// </summary>
        private sealed class AlwaysSearch : IShouldSearchForLaunchMonitorDevicesService
        {
            private readonly BehaviorSubject<bool> _search = new(true);

            public IDisposable Subscribe(IObserver<bool> observer) => _search.Subscribe(observer);

            public IDisposable TryConnect(ILaunchMonitorReceiver receiver) => Disposable.Empty;
        }

        /// <summary>
        /// Both dispatcher schedulers map to the default thread-pool scheduler, so nothing depends
        /// on a UI message loop.
        /// </summary>
        private sealed class PoolSchedulers : ISchedulers
        {
            public IScheduler CurrentThread => Scheduler.CurrentThread;
            public IScheduler Dispatcher => Scheduler.Default;
            public IScheduler UiDispatcher => Scheduler.Default;
            public IScheduler Immediate => Scheduler.Immediate;
            public IScheduler NewThread => NewThreadScheduler.Default;
            public TaskScheduler TaskScheduler => TaskScheduler.Default;
            public IScheduler Default => Scheduler.Default;
        }
    }
}
