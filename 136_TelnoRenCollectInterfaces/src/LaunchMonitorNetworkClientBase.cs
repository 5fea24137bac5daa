/*
 * Base for launch monitor clients that talk over TCP. Connect tries each configured port in order,
 * keeps the first that accepts and starts a background worker thread. That thread checks the
 * socket roughly every 50 ms, reads zero-terminated UTF-8 strings and hands each non-empty one,
 * with the subclass's parser, to MessageReceived. Subclasses update the state properties, each of
 * which raises its own event only when the stored reference changes. Dispose closes the stream and
 * client, stops the worker and raises OnClientClosed; the worker calls it on itself when the
 * connection is lost or a read fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Common.Interfaces;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;

namespace TelnoRen.Collect.Interfaces
{
    public abstract class LaunchMonitorNetworkClientBase : ILaunchMonitorDevice
    {
        /// <summary>
        /// Milliseconds the worker sleeps after each loop pass, so an idle connection is checked at
        /// most about 20 times a second.
        /// </summary>
        private const int SleepTimedOut = 50;   // Used in the Data thread to sleep for a short while between reads.
        /// <summary>
        /// Ports tried in the given order by Connect; never empty, because the constructor rejects
        /// a call with no ports.
        /// </summary>
        private readonly List<int> _ports;

        private Thread _dataThread;
        private bool _isDeviceConnected;
        private LaunchData _launchData;
        private bool _running;
        private SensorState _sensorState;
        private Stream _stream;
        private StrokeConditions _strokeConditions;
        private StrokeData _strokeData;
        private TcpClient _tcpClient;
        private TrackerState _trackerState;
        private List<BallTrajectoryPoint> _trajectoryData;
        /// <summary>
        /// Shared by all instances to decode the bytes collected by ReadString.
        /// </summary>
        private static readonly UTF8Encoding Encoding = new UTF8Encoding();

        protected LaunchMonitorNetworkClientBase(IPAddress address, params int[] ports)
        {
            // An empty port list would leave Connect with nothing to try, so it is rejected here.
            if (ports.Length == 0) throw new ArgumentException("Must specify at least one port");

            // This assignment raises no event, because the field already defaults to null and the
            // setter returns on an unchanged value.
            StrokeConditions = null;

            IPAddress = address;
            _ports = new List<int>(ports);
        }

        public IPAddress IPAddress { get; private set; }

        /// <summary>
        /// Holds the port of the last successful Connect; zero until then.
        /// </summary>
        public int Port { get; private set; }

        public void Dispose()
        {
            // ConnectedChanged fires only if the client was connected, because the setter ignores
            // an unchanged value.
            IsDeviceConnected = false;  // Raise Changed event.

            // Clearing the flag first makes the worker loop stop at its next check, and makes the
            // check after the loop skip a second Dispose.
            _running = false;

            if (_stream != null) _stream.Close();
            if (_tcpClient != null) _tcpClient.Close();

            // When the data thread calls Dispose on itself, it does not wait on or abort its own
            // thread.
            if (_dataThread != null)
            {
                if (_dataThread != Thread.CurrentThread) ThreadHelper.TryWaitThenAbortThread(_dataThread);
                _dataThread = null;
            }

            // Raised on every Dispose, including those Connect makes after a socket error on a
            // port, so listeners may see it several times during one Connect call.
            if (OnClientClosed != null) OnClientClosed();
        }

        public bool IsDeviceConnected
        {
            get { return _isDeviceConnected; }
            // Public setter; ConnectedChanged subscribers are told only on a real change, and
            // receive no arguments.
            set
            {
                if (_isDeviceConnected == value) return;
                _isDeviceConnected = value;
                if (ConnectedChanged != null) ConnectedChanged();
            }
        }
        public event Action ConnectedChanged;
        public event Action OnClientClosed;

        public event Action OnSensorStateChanged;
        public event Action OnTrackerStateChanged;
        public event Action OnLaunchData;
        public event Action OnStrokeData;
        public event Action OnStrokeConditionsChanged;


        /// <summary>
        /// Compared by reference, so a subclass must assign a new SensorState object for
        /// OnSensorStateChanged to fire; changing StateString on the current object raises nothing.
        /// </summary>
        public SensorState SensorState
        {
            get { return _sensorState; }
            protected set
            {
                if (_sensorState == value) return;
                _sensorState = value;
                if (OnSensorStateChanged != null) OnSensorStateChanged();
            }
        }

        /// <summary>
        /// Same reference rule as SensorState: only assigning a different object raises
        /// OnTrackerStateChanged.
        /// </summary>
        public TrackerState TrackerState
        {
            get { return _trackerState; }
            protected set
            {
                if (_trackerState == value) return;
                _trackerState = value;
                if (OnTrackerStateChanged != null) OnTrackerStateChanged();
            }
        }
        /// <summary>
        /// Unlike the other state properties its setter is public, so outside code can also raise
        /// OnLaunchData by assigning a different object.
        /// </summary>
        public LaunchData LaunchData
        {
            get { return _launchData; }
            set
            {
                if (_launchData == value) return;
                _launchData = value;
                if (OnLaunchData != null) OnLaunchData();
            }
        }

        public StrokeData StrokeData
        {
            get { return _strokeData; }
            protected set
            {
                if (_strokeData == value) return;
                _strokeData = value;
                if (OnStrokeData != null) OnStrokeData();
            }
        }

        public StrokeConditions StrokeConditions
        {
            get { return _strokeConditions; }
            protected set
            {
                if (_strokeConditions == value) return;
                _strokeConditions = value;
                if (OnStrokeConditionsChanged != null) OnStrokeConditionsChanged();
            }
        }

        /// <summary>
        /// Returns at once if already connected. Otherwise each port is tried in turn; on success
        /// the stream, flags, Port and worker thread are set up and the method returns, so later
        /// ports are not tried. If every port fails, it returns without throwing and
        /// IsDeviceConnected is false.
        /// </summary>
        public void Connect()
        {
            // Do not allow existing state or this code will do funky stuff.
            if (IsDeviceConnected) return;

            Log.Collect.Debug("Connecting to " + LaunchMonitorType);

            foreach (var port in _ports)
            {
                try
                {
                    // A new TcpClient is made for each port attempt.
                    _tcpClient = new TcpClient();
                    _tcpClient.Connect(IPAddress, port);
                    // Turns on TCP keep-alive so the operating system probes the peer while no
                    // data flows.
                    _tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive,true);
                    _stream = _tcpClient.GetStream();
                    // The flags are set before the thread starts, because the worker loop exits
                    // immediately if _running is false.
                    IsDeviceConnected = true;
                    _running = true;
                    Port = port;
                    _dataThread = new Thread(DataThreadFunc);
                    _dataThread.Name = DeviceName + " worker";
                    _dataThread.Start();
                    return;
                }
                catch (SocketException)
                {
                    // Dispose resets the connection state and raises OnClientClosed, then the loop
                    // moves on to the next port.
                    Dispose();
                }
                catch (Exception e)
                {
                    // Other failures are logged and the loop goes on to the next port.
                    IsDeviceConnected = false;
                    Log.Collect.Error("LaunchMonitorNetworkClientBase.Connect failed when connecting to [" + DeviceName + "].\nException: " + e);
                }
            }
        }

        private string DeviceName { get { return LaunchMonitorType.GetStringValue(); } }

        /// <summary>
        /// Reads bytes up to a zero byte and decodes them as one message, e.g. bytes 0x41 0x42 0x00
        /// give "AB" and a lone 0x00 gives an empty string. Returns null if the first read hits end
        /// of stream. On a read error it marks the client disconnected and returns null instead of
        /// throwing.
        /// </summary>
        private string ReadString(Stream stream, Encoding encoding)
        {
            try
            {
                using (var memoryStream = new MemoryStream())
                {
                    var b = stream.ReadByte();

                    if (b == -1) return null;

                    // The test b > 0 stops on the zero terminator and on -1 at end of stream
                    // alike, so a message cut off by the stream ending is still returned.
                    while (b > 0)
                    {
                        memoryStream.WriteByte((byte)b);
                        b = stream.ReadByte();
                    }
                    return encoding.GetString(memoryStream.ToArray());
                }
            }
            catch (IOException ioe)
            {
                Log.Collect.Debug("Lost connection to launchmonitor: " + ioe);
                IsDeviceConnected = false;
                return null;
            }
            catch (Exception e)
            {
                Log.Collect.Warn("LaunchMonitorNetworkClientBase.ReadString failed " + e);
                IsDeviceConnected = false;
                return null;
            }
        }

        /// <summary>
        /// Worker loop, run while _running is set and the client reports connected. Poll with a
        /// zero timeout is true when data is readable or the connection has closed; a one-byte Peek
        /// returning 0 then means the peer closed, which becomes an IOException so the catch below
        /// disposes the client. Data is read only when Available is positive, so the first ReadByte
        /// has bytes waiting.
        /// </summary>
        private void DataThreadFunc()
        {
            try
            {
                while (_running && _tcpClient.Connected)
                {
                    // Check we're positively still connected.
                    if (_tcpClient.Client.Poll(0, SelectMode.SelectRead))
                    {
                        byte[] buff = new byte[1];
                        // Peek leaves the byte in the socket buffer, so the read that follows
                        // still receives it.
                        if (_tcpClient.Client.Receive(buff, SocketFlags.Peek) == 0)
                        {
                            // Connection closed, reset or terminated...
                            throw new IOException("Connection closed, reset or terminated");
                        }
                    }

                    // If there's data to receive, receive it.
                    if (_tcpClient.Available > 0)
                    {
                        var s = ReadString(_stream, Encoding);

                        // Null from a failed or ended read, and empty strings from back-to-back
                        // terminators, are skipped.
                        if (!string.IsNullOrEmpty(s)) MessageReceived(Parser, s);
                    }

                    // Sleep a short while to save CPU cycles.
                    Thread.Sleep(SleepTimedOut);
                }
                // Reaching here with _running still true means the socket reported itself
                // disconnected, so clean up; if Dispose had cleared _running it has already run.
                if (_running) Dispose();
            }
            catch (ThreadAbortException)
            {
                // When the thread is aborted, Dispose runs on this thread, where it does not wait
                // on itself.
                Dispose();
            }
            catch (IOException ioe)
            {
                Log.Collect.Warn("LaunchMonitorNetworkClientBase.DataThreadFunc: Lost connection to launchmonitor socket: " + ioe.Message);
                Dispose();
            }
            catch (Exception e)
            {
                Log.Collect.Warn("LaunchMonitorNetworkClientBase.DataThreadFunc failed: " + e);
                Dispose();
            }
        }

        /// <summary>
        /// Supplied by the subclass and passed to MessageReceived with every message.
        /// </summary>
        protected abstract ILaunchMonitorDataParser Parser { get; }

        public abstract bool IsAvailable();

        public abstract LaunchMonitorType LaunchMonitorType { get; }

        /// <summary>
        /// Called on the worker thread for each non-empty message; an exception thrown here reaches
        /// the catch-all in the worker, which logs it and disposes the client.
        /// </summary>
        protected abstract void MessageReceived(ILaunchMonitorDataParser parser, string message);

        public abstract bool IsDriverInstalled { get; }
        public abstract bool IsLibraryInstalled { get; }
    }
}
