/*
 * Sends each rendered log4net event over a TCP connection as bytes in the configured encoding.
 * While no connection is open, events are queued and Reconnect starts at most one background
 * ConnectAsync task. When that task connects, it publishes the client and empties the queue
 * through WriteEvent. Client, ConnectTask, the queue and the last-attempt time are shared between
 * logging threads and the connect task. ActivateOptions must run after RemoteHost and RemotePort
 * are set.
 */
using log4net.Appender;
using log4net.Core;
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Globalization;

namespace TelnoRen.Services.Logging.log4net
{
    public class TcpAppender : AppenderSkeleton
    {
        /// <summary>
        /// Stays -1 until RemotePort is set, so ActivateOptions rejects a port that was never
        /// configured.
        /// </summary>
        private int _remotePort;
        /// <summary>
        /// Holds the start time of the last connect attempt, used to throttle further attempts.
        /// </summary>
        private DateTimeOffset? _lastConnectAttempt;
        /// <summary>
        /// Holds events waiting for a connection; it is concurrent because logging threads add to
        /// it while the connect task removes from it.
        /// </summary>
        private readonly ConcurrentQueue<LoggingEvent> _eventBuffer = new ConcurrentQueue<LoggingEvent>();

        public TcpAppender()
        {
            _remotePort = -1;
        }

        public string RemoteHost { get; set; }
        public Encoding Encoding { get; set; } = Encoding.Default;
        private TcpClient Client { get; set; }

        public int RemotePort
        {
            get => this._remotePort;
            set
            {
                // Accepts only 0 to 65535; for example, 70000 or -1 throws.
                if (value < 0 || value > ushort.MaxValue)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), value, "The value specified is less than " + 0.ToString(NumberFormatInfo.InvariantInfo) + " or greater than " + ((int)ushort.MaxValue).ToString(NumberFormatInfo.InvariantInfo) + ".");
                }
                else
                    this._remotePort = value;
            }
        }

        private Task ConnectTask { get; set; }

        /// <summary>
        /// Makes log4net require a layout, which RenderLoggingEvent in WriteEvent depends on.
        /// </summary>
        protected override bool RequiresLayout => true;

        public override void ActivateOptions()
        {
            base.ActivateOptions();

            if (string.IsNullOrWhiteSpace(this.RemoteHost))
            {
                throw new InvalidOperationException("RemoteHost is not set.");
            }

            if (this.RemotePort < 0 || this.RemotePort > ushort.MaxValue)
            {
                throw new InvalidOperationException($"The RemotePort {this.RemotePort} is less than " + 0.ToString(NumberFormatInfo.InvariantInfo) + " or greater than " + ((int)ushort.MaxValue).ToString(NumberFormatInfo.InvariantInfo) + ".");
            }


        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            // When disconnected, a wait of 0 means the throttle almost never applies, so an
            // attempt goes ahead unless a connect task is still running.
            if (Client?.Connected ?? false)
            {
                WriteEvent(loggingEvent);
            }
            else
                Reconnect(loggingEvent, 0);
        }

        protected override void Append(LoggingEvent[] loggingEvents)
        {
            if (Client?.Connected ?? false)
            {
                Array.ForEach(loggingEvents, WriteEvent);
            }
            else
            {
                // The whole batch is queued here, so null is passed to keep Reconnect from queuing
                // anything twice.
                Array.ForEach(loggingEvents, le => _eventBuffer.Enqueue(le));
                Reconnect(null, 0);
            }
        }

        private void Reconnect(LoggingEvent loggingEvent, int waitMilliSecs = 3000)
        {
            // Null means the caller has already queued its events.
            if (loggingEvent != null)
            {
                _eventBuffer.Enqueue(loggingEvent);
            }

            // With the default 3000 ms, a call 1 second after an attempt returns here and leaves
            // its event queued for later.
            if (_lastConnectAttempt != null && DateTimeOffset.Now < _lastConnectAttempt + TimeSpan.FromMilliseconds(waitMilliSecs))
            {
                return;
            }
            _lastConnectAttempt = DateTimeOffset.Now;

            // The lock makes the check and start of ConnectTask one step, so only one connect runs
            // at a time.
            lock (this)
            {
                if (ConnectTask != null && !ConnectTask.IsCompleted)
                {
                    return;
                }

                ConnectTask = Task.Run(ConnectAsync);
            }
        }

        private async Task ConnectAsync()
        {
            if (Client?.Connected ?? false)
            {
                Client.Close();
                Client = null;
            }

            var newClient = new TcpClient();

            try
            {
                await newClient.ConnectAsync(RemoteHost, RemotePort);
                // The client is published before the queue is drained, so new appends write
                // directly; clearing ConnectTask lets a later Reconnect start again.
                Client = newClient;
                lock (this)
                {
                    ConnectTask = null;
                }

                // Drains the queue oldest first; if the connection drops, WriteEvent requeues the
                // event.
                while (_eventBuffer.TryDequeue(out var buffferedLogEvent))
                {
                    WriteEvent(buffferedLogEvent);
                }

            }
            catch (Exception e)
            {
                // On failure the queued events stay buffered; the completed task lets the next
                // Reconnect try again.
                ErrorHandler.Error("Failed to connect to " + RemoteHost, e);
            }
        }

        private void WriteEvent(LoggingEvent loggingEvent)
        {
            var message = RenderLoggingEvent(loggingEvent).ToCharArray();
            var data = Encoding.GetBytes(message);

            // A local copy keeps the check and the write on the same client even if the connect
            // task replaces it.
            var client = this.Client;
            if (client == null || !client.Connected)
            {
                // Uses the default 3000 ms throttle; the event is queued inside Reconnect.
                Reconnect(loggingEvent);
                return;
            }

            try
            {
                var stream = client.GetStream();

                // The write is only started here, so Append does not block on the network.
                Task.Factory
                    .FromAsync(stream.BeginWrite(data, 0, data.Length,  null, Client), stream.EndWrite)
                    .ContinueWith((tf) =>
                    {
                        // This continuation is only run if the write task did not complete successfully
                        ErrorHandler.Error($"Unable to send logging event to remote host {RemoteHost} on port {RemotePort}.",
                            tf.Exception, ErrorCode.WriteFailure);
                        // The failed event is queued again for the next connection.
                        Reconnect(loggingEvent);
                    }, TaskContinuationOptions.NotOnRanToCompletion);
            }
            catch (ObjectDisposedException e)
            {
                // Thrown synchronously when the client or stream has already been disposed.
                ErrorHandler.Error($"Unable to send logging event to remote host {RemoteHost} on port {RemotePort}",
                    e, ErrorCode.WriteFailure);
                Reconnect(loggingEvent);
            }
            catch (System.IO.IOException e)
            {
                // Covers I/O errors raised while starting the write; the event is queued again.
                ErrorHandler.Error($"Unable to send logging event to remote host {RemoteHost} on port {RemotePort}",
                    e, ErrorCode.WriteFailure);
                Reconnect(loggingEvent);
            }
        }

    }
}
