/*
 * Acts as a client of a simulator server over two named pipes: it sends key/value messages tagged
 * with a numeric MSGID and receives messages that a PipeReader worker hands back as MessageBuilder
 * objects. The reader's ProgressChanged handler parses each message by its ID into ForesightData,
 * enqueues it under _queueLock and signals _queueEvent. A dedicated queue thread, started in the
 * constructor, wakes on that signal, drains the queue and raises the typed events outside the
 * lock. ConnectAndStartRead must succeed before sends or reads work; Disconnect closes everything
 * and clears _isInitialized, so the next ConnectAndStartRead builds fresh pipes and a fresh queue.
 */
using MelraLin.Collect.LaunchMonitor.Foresight.Sdk;
using TelnoRen.Services.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;

namespace MelraLin.Collect.LaunchMonitor.Foresight.Sim
{
    public class ForesightClientListener : IDisposable
    {
        /// <summary>
        /// Auto-reset, so several Sets before the queue thread wakes collapse into one wake-up;
        /// that is enough because HandleNewMsg drains the whole queue each time.
        /// </summary>
        readonly AutoResetEvent _queueEvent = new AutoResetEvent(false);
        const int ShotID = 0; // We will always use 0 for the shot number.
        const string RX_PIPE_NAME = "FS_SIM_SERVER_PIPE_TX";
        const string TX_PIPE_NAME = "FS_SIM_SERVER_PIPE_RX";
        /// <summary>
        /// Guards only _connectionTickRunning; the lock is held just long enough to test and set
        /// the flag, never across the blocking pipe connect.
        /// </summary>
        const string ConTickLock = "Lock";
        readonly Thread _queueHandleMsgThread;
        readonly object _queueLock = new object();
        NamedPipeClientStream _clientRxPipe;
        NamedPipeClientStream _clientTxPipe;
        /// <summary>
        /// True while ConnectAndStartRead or Disconnect is working, so the two never run at once;
        /// the loser returns early instead of waiting.
        /// </summary>
        bool _connectionTickRunning;
        bool _isConnected;
        bool _isDisposed;
        bool _isInitialized;
        PipeReader _mPipeReaderThrd;
        ReceiveMsgWaitQueue _mRcvMsgQue;
        StreamReader _pipeReader;
        StreamWriter _pipeWriter;
        bool _runQueueThread;
        string _serverName;

        /// <summary>
        /// All four events are raised on the internal queue thread, not on the pipe reader's thread
        /// or the caller's thread, one call per received item.
        /// </summary>
        public event Action<HeadMeasurementData> ReceivedHeadMeasurmentData;
        public event Action<ScreenImpactData> ReceivedScreenImpactData;
        public event Action<ShotData> ReceivedShotData;
        public event Action<SpinData> ReceivedSpinData;

        /// <summary>
        /// "." addresses the local machine, so both pipes are opened on this host.
        /// </summary>
        public ForesightClientListener()
            : this(".")
        {
        }

        public ForesightClientListener(string serverName)
        {
            // Pipes and queue must exist before the queue thread starts, because that thread reads
            // _mRcvMsgQue as soon as it is signalled.
            Initialize(serverName);

            _queueHandleMsgThread = new Thread(QueueHandleMsgThread);
            // Set before Start so the thread's while loop does not see false and exit immediately.
            _runQueueThread = true;
            _queueHandleMsgThread.Start();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            if (_isDisposed) return;

            try
            {
                // Closes the pipes and stops the reader first, so no new messages are enqueued
                // while the queue thread is being shut down.
                Disconnect();

                _runQueueThread = false;
                // Wakes the queue thread out of WaitOne; it handles anything still queued, then
                // sees _runQueueThread false and leaves its loop.
                _queueEvent.Set();
                // The event is disposed only once the queue thread has ended, so it never waits on
                // a disposed event; not when Dispose runs on that thread from an event handler.
                if (Thread.CurrentThread != _queueHandleMsgThread)
                {
                    _queueHandleMsgThread.Join();
                }

                // Setting _isDisposed under the same lock that PipeReaderThrdProgressChanged takes
                // before calling Set means a late message can never signal the event after it has
                // been disposed.
                lock (_queueLock)
                {
                    _isDisposed = true;
                    _queueEvent.Dispose();
                }
            }
            finally
            {
                // Marks the object disposed even if Disconnect or Join throws, so a second Dispose
                // call returns at once.
                _isDisposed = true;
            }
        }

        public bool ConnectAndStartRead()
        {
            // After Disconnect has cleared _isInitialized, the closed pipe objects are replaced
            // here, since a closed pipe stream cannot be connected again.
            if (!_isInitialized)
            {
                Initialize(_serverName);
            }

            var bRet = false;

            lock (ConTickLock)
            {
                // A connect or disconnect is already underway; report whether a reader has been
                // started rather than starting a second one.
                if (_connectionTickRunning) return (_mPipeReaderThrd != null);
                _connectionTickRunning = true;
            }

            // When already connected nothing is attempted and bRet stays false, so the result
            // means "connected by this call", not "currently connected".
            if (!_isConnected)
            {
                // Gives each pipe up to 200 ms to connect.
                bRet = Connect(200);
                if (_isConnected)
                {
                    // This really should be in the Connect method but to minimize checkin problem with Relink code
                    // just leave it here for now.

                    _mPipeReaderThrd = new PipeReader();
                    // The reader thread reads from the StreamReader over the receive pipe; each
                    // parsed message comes back through ProgressChanged.
                    _mPipeReaderThrd.m_PipeReader = _pipeReader;

                    _mPipeReaderThrd.ProgressChanged += PipeReaderThrdProgressChanged;
                    _mPipeReaderThrd.StartReaderThread();
                    // Blocks the caller for half a second after the reader thread is started,
                    // before the method returns.
                    Thread.Sleep(500);
                }
            }

            lock (ConTickLock)
            {
                _connectionTickRunning = false;
            }

            return bRet;
        }

        public bool Disconnect()
        {
            lock (ConTickLock)
            {
                // Returns false without closing anything if a connect is in progress.
                if (_connectionTickRunning) return false;
                _connectionTickRunning = true;
            }

            if (_clientRxPipe.IsConnected)
            {
                // The reader is closed before its pipe, and both are closed before the reader
                // thread is stopped.
                _pipeReader.Close();
                _clientRxPipe.Close();
            }

            if (_clientTxPipe.IsConnected)
            {
                _pipeWriter.Close();
                _clientTxPipe.Close();
            }

            if (_mPipeReaderThrd != null)
            {
                _mPipeReaderThrd.StopReaderThread();
                _mPipeReaderThrd = null;
            }

            lock (ConTickLock)
            {
                _connectionTickRunning = false;
            }

            _isConnected = false;
            // Forces ConnectAndStartRead to call Initialize again, which also replaces the queue
            // and drops any items not yet handled.
            _isInitialized = false;
            return true;
        }

        /// <summary>
        /// Non-blocking poll: returns the oldest queued item, or null when the queue is empty. Both
        /// branches end the loop, so it runs exactly once. Because the queue thread drains the
        /// queue on every signal, this usually finds only items the thread has not reached yet; it
        /// can also return null for a message with an unrecognised ID.
        /// </summary>
        public ForesightData GetNextEventData()
        {
            ForesightData rcvFSData = null;

            bool isFinished = false;
            while (!isFinished)
            {
                lock (_queueLock)
                {
                    if (_mRcvMsgQue.Count > 0)
                    {
                        rcvFSData = _mRcvMsgQue.Dequeue();
                        isFinished = true;
                    }
                    else
                    {
                        isFinished = true;
                    }
                }
            }

            return rcvFSData;
        }

        public bool SendHMTMessage(HeadMeasurementData hmtData)
        {
            var hmtBuf = BuildHMTMessage(hmtData);
            return SendMessage(hmtBuf);
        }

        public bool SendIsConnectedMessage()
        {
            // Fixed serial number and version reported to the server in the connected status
            // message.
            const string LMSerialNum = "12345";
            const string Version = "4.5.0";

            // Builds message 102 with LM_CONNECTED set to YES.
            var bufLMMsg = BuildLMMessage(LMSerialNum, Version, true);

            var bSent = SendMessage(bufLMMsg);
            return bSent;
        }

        public bool SendShotMessage(ref ShotData shotData)
        {
            var msgBuf = BuildShotMessage(ref shotData);
            return SendMessage(msgBuf);
        }

        public bool SendSpinMessage(ref ShotData shotData)
        {
            var shotSpinMsgBuf = BuildShotSpinMessage(ref shotData);
            return SendMessage(shotSpinMsgBuf);
        }

        char[] BuildHMTMessage(HeadMeasurementData hmtData)
        {
            // Message 107; SHOT_ID is always the constant 0 here, unlike shot messages, which send
            // shotData.ShotID.
            var msgBldr = new MessageBuilder(new MessagePair("MSGID", "107"));
            msgBldr.AddMessagePair("SHOT_ID", ShotID.ToString());
            msgBldr.AddMessagePair("LM_INDEX", hmtData.LMIndex.ToString());
            msgBldr.AddMessagePair("HMT", "2");
            // InvariantCulture keeps '.' as the decimal separator whatever the machine's locale,
            // so the server sees the same text everywhere.
            msgBldr.AddMessagePair("CLUBSPEED_MPH", hmtData.ClubSpeedMph.ToString(CultureInfo.InvariantCulture));
            msgBldr.AddMessagePair("HPATH_DEG", hmtData.HorizontalPathDegrees.ToString(CultureInfo.InvariantCulture));
            msgBldr.AddMessagePair("VPATH_DEG", hmtData.VerticalPathDegrees.ToString(CultureInfo.InvariantCulture));
            msgBldr.AddMessagePair("FACE_T_DEG", hmtData.FaceAngleDegrees.ToString(CultureInfo.InvariantCulture));
            msgBldr.AddMessagePair("LIE_DEG", hmtData.LieDegrees.ToString(CultureInfo.InvariantCulture));
            msgBldr.AddMessagePair("LOFT_DEG", hmtData.LoftDegrees.ToString(CultureInfo.InvariantCulture));
            msgBldr.AddMessagePair("HIMPACT_MM", hmtData.HorizontalImpactMm.ToString(CultureInfo.InvariantCulture));
            msgBldr.AddMessagePair("VIMPACT_MM", hmtData.VerticalImpactMm.ToString(CultureInfo.InvariantCulture));
            msgBldr.AddMessagePair("FAXIS_DEG", hmtData.FAxisDegrees.ToString(CultureInfo.InvariantCulture));
            msgBldr.AddMessagePair("ELOFT_DEG", hmtData.EffectiveLoftDegrees.ToString(CultureInfo.InvariantCulture));
            msgBldr.AddMessagePair("STOP_X", hmtData.StableTopXMm.ToString(CultureInfo.InvariantCulture));
            msgBldr.AddMessagePair("STOP_Y", hmtData.StableTopYMm.ToString(CultureInfo.InvariantCulture));
            msgBldr.AddMessagePair("SMID_X", hmtData.StableMidXMm.ToString(CultureInfo.InvariantCulture));
            msgBldr.AddMessagePair("SMID_Y", hmtData.StableMidYMm.ToString(CultureInfo.InvariantCulture));
            msgBldr.AddMessagePair("SBOT_X", hmtData.StableBotXMm.ToString(CultureInfo.InvariantCulture));
            msgBldr.AddMessagePair("SBOT_Y", hmtData.StableBotYMm.ToString(CultureInfo.InvariantCulture));
            msgBldr.AddMessagePair("SHEEL_X", hmtData.StableHeelXMm.ToString(CultureInfo.InvariantCulture));
            msgBldr.AddMessagePair("SHEEL_Y", hmtData.StableHeelYMm.ToString(CultureInfo.InvariantCulture));
            return msgBldr.BuildMessage();
        }

        char[] BuildLMMessage(string LMSerialNum, string Version, bool bConnected)
        {
            var msgBldr = new MessageBuilder(new MessagePair("MSGID", "102"));
            msgBldr.AddMessagePair("LM_CONNECTED", bConnected ? "YES" : "NO");
            msgBldr.AddMessagePair("LM_ID", "0");
            msgBldr.AddMessagePair("LM_VERSION", Version);
            msgBldr.AddMessagePair("LM_SERIALNUM", LMSerialNum);
            return msgBldr.BuildMessage();
        }

        char[] BuildShotMessage(ref ShotData shotData)
        {
            // Message 100 carries the full shot; message 101 below uses the same fields under a
            // different ID.
            return BuildShotRelatedMessage(ref shotData, "100");
        }

        char[] BuildShotRelatedMessage(ref ShotData shotData, string shotDataID)
        {
            var msgBldr = new MessageBuilder(new MessagePair("MSGID", shotDataID));
            msgBldr.AddMessagePair("SHOT_ID", shotData.ShotID.ToString());
            msgBldr.AddMessagePair("SIMSHOT", "1");
            // "f2" rounds to two decimals, for example 1234.567 becomes "1234.57".
            msgBldr.AddMessagePair("AZIMTHDEG", shotData.AzimuthDegrees.ToString("f2", CultureInfo.InvariantCulture));
            msgBldr.AddMessagePair("BACKSPIN_SPIN", shotData.BackSpinRpm.ToString("f2", CultureInfo.InvariantCulture));

            msgBldr.AddMessagePair("ELIVATDEG", shotData.ElevationDegrees.ToString("f2", CultureInfo.InvariantCulture));
            msgBldr.AddMessagePair("LM_INDEX", shotData.LMIndex.ToString());
            msgBldr.AddMessagePair("MSEC_SINCE_CONTACT", shotData.MsSinceContact.ToString(CultureInfo.InvariantCulture));
            msgBldr.AddMessagePair("SIDESPIN_SPIN", shotData.SideSpinRpm.ToString("f2", CultureInfo.InvariantCulture));
            msgBldr.AddMessagePair("SPEED", shotData.SpeedMetersPerSecond.ToString("f2", CultureInfo.InvariantCulture));

            msgBldr.AddMessagePair("X_STARTMETERS", shotData.XstartMeters.ToString("f2", CultureInfo.InvariantCulture));
            msgBldr.AddMessagePair("Y_STARTMETERS", shotData.YstartMeters.ToString("f2", CultureInfo.InvariantCulture));
            msgBldr.AddMessagePair("Z_STARTMETERS", shotData.ZstartMeters.ToString("f2", CultureInfo.InvariantCulture));
            // Total spin is the magnitude of the side and back spin, for example side 300 and back
            // 4000 give sqrt(90000 + 16000000), sent as "4011.23"; the value is also written into
            // the caller's ShotData.
            shotData.TotalSpinRpm = Math.Sqrt(Math.Pow(shotData.SideSpinRpm, 2)
                                              + Math.Pow(shotData.BackSpinRpm, 2));
            msgBldr.AddMessagePair("TOTALSPIN_SPIN", shotData.TotalSpinRpm.ToString("f2", CultureInfo.InvariantCulture));
            return msgBldr.BuildMessage();
        }

        char[] BuildShotSpinMessage(ref ShotData shotData)
        {
            return BuildShotRelatedMessage(ref shotData, "101");
        }

        bool Connect(int timeOutMs)
        {
            // The receive pipe is tried first; if it fails the transmit pipe is not tried. If
            // receive connects but transmit fails, the receive pipe stays connected and is skipped
            // quickly on the next attempt.
            if (ConnectToPipe(_clientRxPipe, timeOutMs)
                && ConnectToPipe(_clientTxPipe, timeOutMs))
            {
                // With AutoFlush each Write in SendMessage reaches the pipe immediately instead of
                // waiting in the writer's buffer.
                _pipeWriter.AutoFlush = true;
                _isConnected = true;
            }

            return _isConnected;
        }

        bool ConnectToPipe(NamedPipeClientStream ClientPipe, int timeOutMs)
        {
            // Already connected pipes count as success, which lets a retry pick up where an
            // earlier partial connect stopped.
            if (ClientPipe.IsConnected) return true;

            try
            {
                ClientPipe.Connect(timeOutMs);
                return true;
            }
            catch (TimeoutException e)
            {
                Log.Collect.Warn(e, "Timed out trying to connect to pipe.");
            }
            catch (IOException e)
            {
                Log.Collect.Warn(e, "Error connecting to pipe.");
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Collect.Warn(e, "Error connecting to pipe. Typically observed after closing simulator software.");
            }
            catch (Exception e)
            {
                Log.Collect.Error(e, "Unexpected error.");
            }

            // Every failure is logged and turned into false, so Connect never throws for a pipe
            // that cannot be reached.
            return false;
        }

        void HandleNewMsg()
        {
            // The queue is copied and cleared under the lock so that event handlers run without
            // holding it; a slow handler then cannot block the reader thread from enqueuing.
            var fsDataCopy = new List<ForesightData>(); // Yikes! Would have to make a copy.

            Log.Collect.Debug("");
            lock (_queueLock)
            {
                fsDataCopy.AddRange(_mRcvMsgQue);
                _mRcvMsgQue.Clear();
            }

            foreach (var item in fsDataCopy)
            {
                var shotData = item as ShotData;
                var screenImpactData = item as ScreenImpactData;
                var spinData = item as SpinData;
                var headMeasurementData = item as HeadMeasurementData;

                try
                {
                    // The first matching type wins; a null item, enqueued for an unrecognised
                    // message ID, matches none of the branches and is dropped.
                    if (shotData != null)
                    {
                        ReceivedShotData?.Invoke(shotData);
                    }
                    else if (screenImpactData != null)
                    {
                        ReceivedScreenImpactData?.Invoke(screenImpactData);
                    }
                    else if (spinData != null)
                    {
                        ReceivedSpinData?.Invoke(spinData);
                    }
                    else if (headMeasurementData != null)
                    {
                        ReceivedHeadMeasurmentData?.Invoke(headMeasurementData);
                    }
                }
                catch (Exception e)
                {
                    // Each item has its own try, so one throwing handler does not stop the
                    // remaining items from being delivered.
                    Log.Collect.Error(e, "Error in event handler.");
                }
            }
        }

        void Initialize(string serverName)
        {
            _serverName = serverName;
            // The receive pipe is the one the server names as its transmit pipe, and the transmit
            // pipe is its receive pipe.
            _clientRxPipe = new NamedPipeClientStream(".",  // Use localhost = ".", can't use servername because it results in the pipe being
                                                            // put on the remote machines named pipe directory.
                RX_PIPE_NAME,
                PipeDirection.InOut,
                PipeOptions.None,
                TokenImpersonationLevel.Impersonation);

            // Impersonation level lets the server act under the client's identity on this pipe.
            _clientTxPipe = new NamedPipeClientStream(serverName, // Use servername parameter in case that the pipes are to exist on a remote host...
                TX_PIPE_NAME,
                PipeDirection.InOut,
                PipeOptions.None,
                TokenImpersonationLevel.Impersonation);
            _pipeReader = new StreamReader(_clientRxPipe);
            _pipeWriter = new StreamWriter(_clientTxPipe);

            // Replaced under the lock because the queue thread and the reader callback may be
            // using the old queue at the same moment.
            lock (_queueLock)
            {
                _mRcvMsgQue = new ReceiveMsgWaitQueue();
            }

            _isInitialized = true;
        }

        void PipeReaderThrdProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The reader thread passes each received message as a MessageBuilder in UserState.
            var msgBldr = (MessageBuilder) e.UserState;
            Log.Collect.Debug("Sim channel message: " + msgBldr.GetMessageID());
            var debugBuf = msgBldr.BuildMessage();
            Log.Collect.Debug(new string(debugBuf));

            ForesightData fsData = null;

            // IDs 203 to 206 map to shot, screen impact, spin and head measurement data; any other
            // ID leaves fsData null, and that null is still enqueued.
            switch (msgBldr.GetMessageID())
            {
                case "203":
                    Log.Collect.Debug("Got shot data from simulator");
                    fsData = Parser.ParseShotMessage(msgBldr);
                    var shotData = (ShotData) fsData;
                    Log.Collect.Debug("ShotData: " + shotData);
                    break;
                case "204":
                    fsData = Parser.ParseImpactMessage(msgBldr);
                    break;
                case "205":
                    Log.Collect.Debug("Got spin data from simulator");
                    fsData = Parser.ParseSpinData(msgBldr);
                    var spinData = (SpinData) fsData;
                    Log.Collect.Debug("SpinData: " + spinData);
                    break;
                case "206":
                    fsData = Parser.ParseHeadMeasurementData(msgBldr);
                    break;
            }

            // Enqueue received shot data
            lock (_queueLock)
            {
                Log.Collect.Debug("Enqued message");
                _mRcvMsgQue.Enqueue(fsData);
                Log.Collect.Debug("Setting event wait handle");
                // Skipped once Dispose has run, since the event may already be disposed; the item
                // stays in the queue.
                if (!_isDisposed)
                    _queueEvent.Set();
            }
        }

        void QueueHandleMsgThread()
        {
            Log.Collect.Debug("");
            // Checked only after each wake-up, which is why Dispose must Set the event after
            // clearing this flag.
            while (_runQueueThread)
            {
                Log.Collect.Debug("While _runQueueThread");
                // HACK: if we wait for an event forever we'll never
                // be able to exit because we're blocking on WaitOne().
                // Setting the Dispose flag only works if you were idle-ish
                // when you dispose or you will get stuck on Dispose() when
                // disposing the window still.
                if (_queueEvent.WaitOne())
                {
                    Log.Collect.Debug("QueueEvent.WaitOne");
                    HandleNewMsg();
                }
            }
        }

        bool SendMessage(char[] msgBuf)
        {
            // An empty buffer is refused with false; otherwise true means only that Write
            // returned, not that the server read the message.
            if (msgBuf.Length == 0)
                return false;

            _pipeWriter.Write(msgBuf);
            return true;
        }
    }
}
