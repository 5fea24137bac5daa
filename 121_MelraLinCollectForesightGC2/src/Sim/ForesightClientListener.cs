using MelraLin.Collect.ForesightGC2.Sdk;
using MotionCatalyst.Logging;
using System.ComponentModel;
using System.IO.Pipes;
using System.Security.Principal;
using System.Collections.Concurrent;
using System.Globalization;



namespace MelraLin.Collect.ForesightGC2.Sim
{
    /// <summary>
    /// Reads simulator messages on a pipe reader thread and queues them. A separate thread then
    /// drains the queue and raises one typed event per message. Outgoing messages go straight to
    /// the TX pipe on the caller's thread.
    /// </summary>
    public sealed class ForesightClientListener : IDisposable
    {
        // just set to 0 for now.
        private const int ShotID = 0;
        /// <summary>
        /// This thread raises the Received events. It runs until Dispose clears _runQueueThread and
        /// sets _queueEvent.
        /// </summary>
        private readonly Thread _queueHandleMsgThread;

        private NamedPipeClientStream _clientRxPipe;
        private NamedPipeClientStream _clientTxPipe;
        private bool _connectionTickRunning;
        private bool _isConnected;
        private bool _isInitialized;
        private PipeReader _mPipeReaderThrd;

        // message dequed from simulator, but not processed yet.
        // set for both protocol version 1 and 2.
        // if process keeps up these should be cleared regualry.
        private ReceiveMsgWaitQueue _mRcvMsgQue;

        // Use same pipe name for both 'server' (RX end in simulator)
        // and TX end here
        private const string RX_PIPE_NAME = "FS_SIM_SERVER_PIPE_TX";

        // The callback function apps can register for when this simulator
        // sends a message to the typical golf sim app. AKA 'RX'
        public event Action<HeadMeasurementData> ReceivedHeadMeasurmentData;
        public event Action<ScreenImpactData> ReceivedScreenImpactData;
        public event Action<ShotData> ReceivedShotData;
        public event Action<SpinData> ReceivedSpinData;



        // Stuff for this app to send messages to the simulator app. AKA 'TX'
        private readonly AutoResetEvent _queueEvent = new(false);
        /// <summary>
        /// Guards _mRcvMsgQue, which the reader thread, the queue thread and GetNextEventData all
        /// touch.
        /// </summary>
        private readonly object _queueLock = new();
        private StreamReader _pipeReader;
        private StreamWriter _pipeWriter;
        private const string TX_PIPE_NAME = "FS_SIM_SERVER_PIPE_RX";
        private const string ConTickLock = "Lock";
        private bool _runQueueThread;
        private bool _isDisposed;


        // assume local simulator on this windows machine.
        public ForesightClientListener()
            : this(".")
        {
        }

        public ForesightClientListener(string serverName)
        {
            Initialize(serverName);

            _queueHandleMsgThread = new Thread(QueueHandleMsgThread);
            _runQueueThread = true;
            _queueHandleMsgThread.Start();
        }



        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // maybe not 'unsafe', but can't find 'unmanaged' resources list for these objects.
            try
            {

                // Some of these might be redundant, atually. Just being careful.
                Disconnect();


                // singal queue thread to stop running., then set handle so it realizes this.
                _runQueueThread = false;
                // The Set wakes the queue thread so it rechecks _runQueueThread and leaves its
                // loop; the event is disposed only once that thread has ended, unless Dispose runs
                // on it from an event handler, which returns to the loop check and ends too.
                _queueEvent.Set();
                if (Thread.CurrentThread != _queueHandleMsgThread)
                {
                    _queueHandleMsgThread.Join();
                }
                lock (_queueLock)
                {
                    _isDisposed = true;
                    _queueEvent.Dispose();
                }


                _mPipeReaderThrd?.Dispose();
            }
            finally
            {
                // Marked disposed even if Disconnect throws, so a second Dispose returns at once.
                _isDisposed = true;
            }
        }

        public bool ConnectAndStartRead()
        {
            if (!_isInitialized)
            {
                this.Initialize(".");
            }

            var ret = false;

            // _connectionTickRunning stops connect and disconnect from running at the same time. A
            // second caller does not wait; it returns at once.
            lock (ConTickLock)
            {
                if (_connectionTickRunning)
                {
                    // While another connect or disconnect is running, this reports true only if a
                    // reader thread already exists.
                    return _mPipeReaderThrd != null;
                }

                _connectionTickRunning = true;
            }

            if (!_isConnected)
            {
                // Each pipe gets its own 200 ms timeout, so a failed attempt can take about 400
                // ms. The TX pipe is only tried after the RX pipe connects.
                ret = Connect(200);

                if (_isConnected)
                {
                    // The reader thread is created only after both pipes connect, and it reads
                    // through the same _pipeReader built in Initialize.
                    _mPipeReaderThrd = new PipeReader { m_PipeReader = _pipeReader };
                    _mPipeReaderThrd.ProgressChanged += PipeReaderThrdProgressChanged;
                    _mPipeReaderThrd.StartReaderThread();

                    // Wait a sec. is there a race condition here between out new reader thread and the simulator?
                    // possibly.
                    Thread.Sleep(500);
                }
            }


            lock (ConTickLock)
            {
                _connectionTickRunning = false;
            }

            return ret;
        }

        public bool Disconnect()
        {
            lock (ConTickLock)
            {
                if (_connectionTickRunning)
                {
                    return false;
                }

                _connectionTickRunning = true;
            }

            // close pipe clients.

            if (_clientRxPipe!.IsConnected)
            {
                // The reader and writer are closed before their pipes. Pipes that never connected
                // are left open.
                _pipeReader.Close();
                _clientRxPipe.Close();
            }

            if (_clientTxPipe!.IsConnected)
            {
                _pipeWriter.Close();
                _clientTxPipe.Close();
            }

            if (_mPipeReaderThrd != null)
            {
                // The reader thread is stopped after the RX stream is closed.
                _mPipeReaderThrd.StopReaderThread();

                _mPipeReaderThrd = null;
            }


            lock (ConTickLock)
            {
                _connectionTickRunning = false;
            }

            // Clearing _isInitialized makes the next ConnectAndStartRead build new pipes and
            // streams, because the closed ones cannot be reopened.
            _isConnected = false;
            _isInitialized = false;
            return true;
        }

        public ForesightData GetNextEventData()
        {
            ForesightData data = null;

            // The loop always ends after one pass. The method returns null when the queue is
            // empty.
            var done = false;

            // Get next message from queue.
            while (!done)
            {
                lock (_queueLock)
                {
                    if (_mRcvMsgQue.Count > 0)
                    {
                        data = _mRcvMsgQue.Dequeue();
                        done = true;
                    }
                    else
                    {
                        // No messages to return.
                        done = true;
                    }
                }
            }

            return data;
        }


        public bool SendHMTMessage(HeadMeasurementData hmtData)
        {
            return SendMessage(BuildHMTMessage(hmtData));
        }

        public bool SendIsConnectedMessage()
        {
            // Always reports a connected monitor with fixed serial and version strings.
            return SendMessage(BuildLMMessage("12345", "4.5.0", true));
        }

        public bool SendShotMessage(ref ShotData shotData)
        {
            return SendMessage(BuildShotMessage(ref shotData));
        }

        public bool SendSpinMessage(ref ShotData shotData)
        {
            return SendMessage(BuildShotSpinMessage(ref shotData));
        }

        // Outgoing (to simulator) messages
        private char[] BuildHMTMessage(HeadMeasurementData hmtData)
        {
            // Outgoing MSGIDs are 100 shot, 101 spin, 102 connection status and 107 club-head.
            // Incoming IDs are in the 200s.
            var builder = new MessageBuilder(new MessagePair("MSGID", "107"));
            // SHOT_ID here is always 0, not taken from hmtData.
            builder.AddMessagePair("SHOT_ID", 0.ToString());
            builder.AddMessagePair("LM_INDEX", hmtData.LMIndex.ToString());
            builder.AddMessagePair("HMT", "2");
            // Invariant culture keeps '.' as the decimal separator whatever the machine's locale
            // is.
            builder.AddMessagePair("CLUBSPEED_MPH", hmtData.ClubSpeedMph.ToString(CultureInfo.InvariantCulture));
            builder.AddMessagePair("HPATH_DEG", hmtData.HorizontalPathDegrees.ToString(CultureInfo.InvariantCulture));
            builder.AddMessagePair("VPATH_DEG", hmtData.VerticalPathDegrees.ToString(CultureInfo.InvariantCulture));
            builder.AddMessagePair("FACE_T_DEG", hmtData.FaceAngleDegrees.ToString(CultureInfo.InvariantCulture));
            builder.AddMessagePair("LIE_DEG", hmtData.LieDegrees.ToString(CultureInfo.InvariantCulture));
            builder.AddMessagePair("LOFT_DEG", hmtData.LoftDegrees.ToString(CultureInfo.InvariantCulture));
            builder.AddMessagePair("HIMPACT_MM", hmtData.HorizontalImpactMm.ToString(CultureInfo.InvariantCulture));
            builder.AddMessagePair("VIMPACT_MM", hmtData.VerticalImpactMm.ToString(CultureInfo.InvariantCulture));
            builder.AddMessagePair("FAXIS_DEG", hmtData.FAxisDegrees.ToString(CultureInfo.InvariantCulture));
            builder.AddMessagePair("ELOFT_DEG", hmtData.EffectiveLoftDegrees.ToString(CultureInfo.InvariantCulture));
            builder.AddMessagePair("STOP_X", hmtData.StableTopXMm.ToString(CultureInfo.InvariantCulture));
            builder.AddMessagePair("STOP_Y", hmtData.StableTopYMm.ToString(CultureInfo.InvariantCulture));
            builder.AddMessagePair("SMID_X", hmtData.StableMidXMm.ToString(CultureInfo.InvariantCulture));
            builder.AddMessagePair("SMID_Y", hmtData.StableMidYMm.ToString(CultureInfo.InvariantCulture));
            builder.AddMessagePair("SBOT_X", hmtData.StableBotXMm.ToString(CultureInfo.InvariantCulture));
            builder.AddMessagePair("SBOT_Y", hmtData.StableBotYMm.ToString(CultureInfo.InvariantCulture));
            builder.AddMessagePair("SHEEL_X", hmtData.StableHeelXMm.ToString(CultureInfo.InvariantCulture));
            builder.AddMessagePair("SHEEL_Y", hmtData.StableHeelYMm.ToString(CultureInfo.InvariantCulture));

            return builder.BuildMessage();
        }
        private char[] BuildLMMessage(string LMSerialNum, string Version, bool bConnected)
        {
            var builder = new MessageBuilder(new MessagePair("MSGID", "102"));
            // The connection flag goes out as the text YES or NO.
            builder.AddMessagePair("LM_CONNECTED", bConnected ? "YES" : "NO");
            builder.AddMessagePair("LM_ID", "0");
            builder.AddMessagePair("LM_VERSION", Version);
            builder.AddMessagePair("LM_SERIALNUM", LMSerialNum);

            return builder.BuildMessage();
        }
        private char[] BuildShotMessage(ref ShotData shotData)
        {
            return BuildShotRelatedMessage(ref shotData, "100");
        }


        // This is generic version for messages that include LSMM
        // shot data. Handles writing all the fields relataed to
        // ShotData struct. Currently shot and spin messages.
        private char[] BuildShotRelatedMessage(ref ShotData shotData, string shotDataID)
        {
            var builder = new MessageBuilder(new MessagePair("MSGID", shotDataID));

            // Shot and spin messages share every field and differ only in MSGID.
            builder.AddMessagePair("SHOT_ID", shotData.ShotID.ToString());
            // Just always set sim shot flag. We don't know mode app is in.
            builder.AddMessagePair("SIMSHOT", "1");
            // "f2" writes two decimal places, for example 3.14159 becomes "3.14".
            builder.AddMessagePair("AZIMTHDEG", shotData.AzimuthDegrees.ToString("f2", CultureInfo.InvariantCulture));
            builder.AddMessagePair("BACKSPIN_SPIN", shotData.BackSpinRpm.ToString("f2", CultureInfo.InvariantCulture));
            builder.AddMessagePair("ELIVATDEG", shotData.ElevationDegrees.ToString("f2", CultureInfo.InvariantCulture));
            builder.AddMessagePair("LM_INDEX", shotData.LMIndex.ToString());
            builder.AddMessagePair("MSEC_SINCE_CONTACT", shotData.MsSinceContact.ToString(CultureInfo.InvariantCulture));
            builder.AddMessagePair("SIDESPIN_SPIN", shotData.SideSpinRpm.ToString("f2", CultureInfo.InvariantCulture));
            builder.AddMessagePair("SPEED", shotData.SpeedMetersPerSecond.ToString("f2", CultureInfo.InvariantCulture));
            builder.AddMessagePair("X_STARTMETERS", shotData.XstartMeters.ToString("f2", CultureInfo.InvariantCulture));
            builder.AddMessagePair("Y_STARTMETERS", shotData.YstartMeters.ToString("f2", CultureInfo.InvariantCulture));
            builder.AddMessagePair("Z_STARTMETERS", shotData.ZstartMeters.ToString("f2", CultureInfo.InvariantCulture));
            // Writes the combined spin back into the caller's ShotData through ref, so the caller
            // sees it after sending. For example, back 3000 and side 1000 rpm give sqrt(9,000,000
            // + 1,000,000) = 3162.28 rpm.
            shotData.TotalSpinRpm = Math.Sqrt(Math.Pow(shotData.SideSpinRpm, 2) + Math.Pow(shotData.BackSpinRpm, 2));
            builder.AddMessagePair("TOTALSPIN_SPIN", shotData.TotalSpinRpm.ToString("f2", CultureInfo.InvariantCulture));

            return builder.BuildMessage();
        }

        private char[] BuildShotSpinMessage(ref ShotData shotData)
        {
            return BuildShotRelatedMessage(ref shotData, "101");
        }

        private bool Connect(int timeOutMs)
        {
            if (ConnectToPipe(_clientRxPipe, timeOutMs) && ConnectToPipe(_clientTxPipe, timeOutMs))
            {
                // AutoFlush makes each Write in SendMessage reach the simulator without an
                // explicit Flush.
                _pipeWriter.AutoFlush = true;
                _isConnected = true;
            }

            return _isConnected;
        }

        // Attempt to connect client pipe to named pipe server, with a timeout.
        private bool ConnectToPipe(NamedPipeClientStream ClientPipe, int timeOutMs)
        {
            // don't bother if we're already connected.
            if (ClientPipe.IsConnected)
            {
                return true;
            }

            try
            {
                ClientPipe.Connect(timeOutMs);
                return true;
            }
            catch (TimeoutException ex)
            {
                // Bad to fail silently, so at least log it.
                Log.Collect.Warn(ex, $"Timed out trying to connect to pipe.");
            }
            catch (IOException ex)
            {
                // Should be rare or non-existent.
                Log.Collect.Warn(ex, $"Error connecting to pipe.");
            }
            catch (UnauthorizedAccessException ex)
            {
                // Have seen this immediately after closing simulator software. I think
                // simulator started responding again before fully shutting down
                Log.Collect.Warn(ex, $"Error connecting to pipe. Typically observed after closing simulator software."); // keep going with other monitors, etc...
            }
            catch (Exception ex)
            {
                // Also shouldn't happen. Need to determine how to handle this.
                Log.Collect.Error(ex, "Unexpected error.");
            }

            return false;
        }

        private void HandleNewMsg()
        {
            var msgList = new List<ForesightData>();

            Log.Collect.Trace("");


            // Takes every waiting message and empties the queue under the lock. Events are raised
            // after the lock is released, so the reader thread can keep enqueuing while handlers
            // run.
            lock (_queueLock)
            {
                msgList.AddRange(_mRcvMsgQue);
                _mRcvMsgQue.Clear();
            }

            // do unlock first, to avoid blocking receipt of new msgs while handling events below.
            foreach (ForesightData fsd in msgList)
            {
                // A message raises at most one event, checked in this order. A null entry matches
                // none of them and is skipped.
                var shotData = fsd as ShotData;
                var screenImpactData = fsd as ScreenImpactData;
                var spinData = fsd as SpinData;
                var hmtData = fsd as HeadMeasurementData;

                // Each handler call has its own try block, so one throwing handler does not stop
                // the remaining messages in the batch.
                try
                {
                    // Note some of these event triggers could be programmer errors if
                    // not enabled before enabling bConnectPipes. 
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
                    else if (hmtData != null)
                    {
                        ReceivedHeadMeasurmentData?.Invoke(hmtData);
                    }
                }
                catch (Exception ex)
                {
                    Log.Collect.Error(ex, "Error in event handler.");
                }


            }
        } // HandleNewMsg

        private void Initialize(string serverName)
        {
            // The RX pipe always opens on the local machine, whatever serverName is; only the TX
            // pipe uses serverName. The RX name ends in _TX because this end reads what the
            // simulator transmits.
            _clientRxPipe = new NamedPipeClientStream(
                ".",
                RX_PIPE_NAME,
                PipeDirection.InOut,
                PipeOptions.None,
                TokenImpersonationLevel.Impersonation
            );

            _clientTxPipe = new NamedPipeClientStream(
                serverName,
                TX_PIPE_NAME,
                PipeDirection.InOut,
                PipeOptions.None,
                TokenImpersonationLevel.Impersonation
            );

            _pipeReader = new StreamReader(_clientRxPipe);
            _pipeWriter = new StreamWriter(_clientTxPipe);

            lock (_queueLock)
            {
                // A new queue replaces the old one, so messages not yet handled before
                // re-initializing are dropped.
                _mRcvMsgQue = new ReceiveMsgWaitQueue();
            }

            _isInitialized = true;
        }

        // Event handler for progress changes in pipe reader thread.
        private void PipeReaderThrdProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState carries the MessageBuilder for one complete message read from the pipe.
            var readMsgBuilder = (MessageBuilder)e.UserState;

            // UserState will be null if new msg was ReadComplete, but StreamReader was empty.
            // Seems to happen only on Disable()
            if (readMsgBuilder == null)
            {
                return;
            }

            Log.Collect.Trace($"Sim channel message: {readMsgBuilder.GetMessageID()}");

            var msgBuf = readMsgBuilder.BuildMessage();

            Log.Collect.Trace(new string(msgBuf));

            ForesightData newMsg = null;

            // Only IDs 203 to 206 are parsed. Any other ID leaves newMsg null, and that null is
            // still enqueued.
            switch (readMsgBuilder.GetMessageID())
            {
                case "203":
                    Log.Collect.Trace("Got shot data from simulator");
                    newMsg = Parser.ParseShotMessage(readMsgBuilder);
                    var shotData = (ShotData)newMsg;
                    Log.Collect.Trace($"ShotData: {shotData}");
                    break;
                case "204":
                    newMsg = Parser.ParseImpactMessage(readMsgBuilder);
                    break;
                case "205":
                    Log.Collect.Trace("Got spin data from simulator");
                    newMsg = Parser.ParseSpinData(readMsgBuilder);
                    var spinData = (SpinData)newMsg;
                    Log.Collect.Trace($"SpinData: {spinData}");
                    break;
                case "206":
                    newMsg = Parser.ParseHeadMeasurementData(readMsgBuilder);
                    break;
            }

            // Seem like we should note some kind of futher sync issue prevention
            // here, but this might be looking too deep...

            lock (_queueLock)
            {
                Log.Collect.Trace("Enqued message");
                _mRcvMsgQue.Enqueue(newMsg);
                Log.Collect.Trace("Setting event wait handle");
                // An AutoResetEvent collapses several Sets into one wake-up. This is enough
                // because HandleNewMsg drains the whole queue each time it wakes.
                if (!_isDisposed)
                    _queueEvent.Set();
            }
        }

        private void QueueHandleMsgThread()
        {

            Log.Collect.Trace("");


            while (_runQueueThread)
            {
                Log.Collect.Trace("While _runQueueThread");
                // Waits with no timeout, so the loop only notices _runQueueThread changing after
                // the event is set.
                if (_queueEvent.WaitOne())
                {
                    // just handle all in queue.
                    Log.Collect.Trace("QueueEvent.WaitOne");
                    HandleNewMsg();
                }
            }
        }

        private bool SendMessage(char[] msgBuf)
        {
            // An empty buffer is not written and reports failure. A non-empty one reports success
            // once Write returns.
            if (msgBuf.Length == 0)
            {
                return false;
            }
            _pipeWriter.Write(msgBuf);
            return true;
        }
    }


}
