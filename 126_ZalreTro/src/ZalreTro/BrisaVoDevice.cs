using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Drawing;
using System.Linq;

namespace ZalreTro
{
    /// <summary>
    /// Available BrisaVo versions
    /// </summary>
    public enum BrisaVoDeviceVersion
    {
        /// <summary>
        /// Not a BrisaVo device.
        /// </summary>
        IncompatibleDevice,
        /// <summary>
        /// A BrisaVo device of any version. Will return this result if device of an unknown version is found.
        /// </summary>
        AnyCompatibleDevice,
        /// <summary>
        /// A BrisaVo V3 device 32x32 resolution.
        /// </summary>
        MeX32V3,
        /// <summary>
        /// A BrisaVo V2 device 32x32 resolution.
        /// </summary>
        MeX32V2,
        /// <summary>
        /// A BrisaVo V4 device 64x64 resolution
        /// </summary>
        MeX64V4
    }

    /// <summary>
    /// This is a BrisaVo acquisition device 
    /// </summary>
    [SerializationVersion(1)]
    [ClassId("804A7988-F26A-4790-8873-356C01E8AEC2")]
    public class BrisaVoDevice : AAcquisitionDevice, IMxSerializable
    {
        #region attributes

        /// <summary>
        /// Expected response time of the device in milliseconds.
        /// </summary>
        private int expectedWaitTime = 50;

        /// <summary>
        /// Timer used for time stamping.
        /// </summary>
        private IStateHandler timeDLLWrapper;

        /// <summary>
        /// Index of the most recent full frame period.
        /// </summary>
        private long lastTimeStamp;

        /// <summary>
        /// Most recently handled frame.
        /// </summary>
        private IDataFrame lastFullFrame = null;

        /// <summary>
        /// Creator of synthesized full frames
        /// </summary>
        private FrameAccumulator fullframeGenerator;


        /// <summary>
        /// Internally refers to the next frame time stamp according to batch mode FPS rate.
        /// </summary>
        private double batchModeFrameDelay;

        /// <summary>
        /// The underlying SerialPort object
        /// </summary>
        private SerialPort serialPort;

        /// <summary>
        /// The frame size in bytes including embedded meta data.
        /// </summary>
        private int inputFrameSize = 0;

        /// <summary>
        /// Request size. Reads must be byte aligned.
        /// </summary>
        private int singleReadSize = 0;

        /// <summary>
        /// To temporarily store version with which the connection is established.
        /// </summary>
        private BrisaVoDeviceVersion deviceVersion = BrisaVoDeviceVersion.IncompatibleDevice;

        /// <summary>
        /// To measure amount of data left after response timer expires while checking RTS signals.
        /// </summary>
        private int[] lostData = new int[10000];

        /// <summary>
        /// To measure amount of data left after response timer expires while checking RTS signals.
        /// </summary>
        private int lostDataPointer = 0;

        #endregion

        #region public interface

        /// <summary>
        /// Creates an instance of <see cref="BrisaVoDevice"/> with given <see cref="BrisaVoSettings"/>
        /// </summary>
        /// <param name="settings">Desired settings</param>
        public BrisaVoDevice(BrisaVoSettings settings)
            : base(settings)
        {
            if (settings == null)
                throw new MxInvalidValueException(ResourceStrings.LookupString(1965462714));
            this.settings = settings;
            this._deviceState = AcquisitionDeviceState.Uninitialized;
        }

        /// <summary>
        /// Internal usage CloneDevice() method
        /// </summary>
        /// <param name="mxd">the object to be cloned</param>
        protected BrisaVoDevice(BrisaVoDevice mxd)
            : base(mxd)
        {
            this.SerialNumber = mxd.SerialNumber;
        }

        /// <summary>
        /// Internal use serialization constructor
        /// </summary>
        /// <param name="info">Data to reconstruct from</param>
        /// <param name="type">Context type</param>
        protected BrisaVoDevice(MxSerializationInfo info, MxSerializationType type)
            : base(info, type)
        {
            if (info.ContainsName("SerialNumber"))
                this.SerialNumber = info.GetString("SerialNumber");
        }

        /// <summary>
        /// Specifies the settings instance for this <see cref="IDevice"/>
        /// </summary>
        public BrisaVoSettings Settings
        {
            get
            {
                return (BrisaVoSettings)this.settings;
            }
            set
            {
                this.settings = value;
            }
        }

        /// <summary>
        /// System tick count equivalent to sync .NET date time
        /// </summary>
        public uint SyncSystemTime { get; private set; }

        /// <summary>
        /// Sync .net DateTime
        /// </summary>
        public DateTime SyncDateTime { get; private set; }

        /// <summary>
        /// Gets the serial number of the BrisaVo device
        /// </summary>
        public string SerialNumber { get; private set; }

        /// <summary>
        /// Gets the settings the device is currently running with.
        /// </summary>
        /// <returns>Run settings as <see cref="BrisaVoSettings"/></returns>
        private BrisaVoSettings getRunSettings()
        {
            return (BrisaVoSettings)this.runSettings;
        }

        /// <summary>
        /// Connected device version (for use in final stage + demo)
        /// </summary>
        public BrisaVoDeviceVersion DeviceVersion
        {
            get
            {
                if (this._deviceState == AcquisitionDeviceState.Started ||
                    this._deviceState == AcquisitionDeviceState.Starting ||
                    this._deviceState == AcquisitionDeviceState.Stopping ||
                    this._deviceState == AcquisitionDeviceState.Initialized
                    )
                {
                    return this.deviceVersion;
                }
                else
                {
                    throw new ImproperDeviceStateException();
                }
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Tries to close a serial port.
        /// </summary>
        private void closePort()
        {
            try
            {
                if (serialPort != null)
                    if (serialPort.IsOpen)
                        serialPort.Close();
            }
            catch (Exception)
            {
                //if fails, no matter
            }
        }

        /// <summary>
        /// Retrieves X frame from BrisaVo and returns false if for some reason fails.
        /// This is for single frame capture bluetooth usage
        /// </summary>
        /// <param name="numFrames">number of frames to retrieve</param>
        /// <returns>false if fails</returns>
        private bool getFrame(int numFrames)
        {
            if (!writeCaptureByteCommand())
            {
                //failed
                this._deviceState = AcquisitionDeviceState.Uninitialized;
                this.closePort();
                return false;
            }
            int actualBytesRead = 0, totalReadSoFar = 0;
            int totalToRead = numFrames * this.singleReadSize;

            byte[] response = new byte[totalToRead];
            try
            {
                serialPort.ReadTimeout = 500;// half a second wait max for a returning byte
                do
                {
                    actualBytesRead = serialPort.Read(response, 0, totalToRead - totalReadSoFar);
                    totalReadSoFar += actualBytesRead;
                } while (totalReadSoFar < totalToRead && actualBytesRead > 0);
            }
            catch (Exception ex)
            {
                this.closePort();
                this._deviceState = AcquisitionDeviceState.Uninitialized;
                this._lastError = ex;
                return false;
            }
            // A short read means the device sent fewer bytes than requested. The port is closed so
            // the next initialize starts fresh.
            if (totalReadSoFar != totalToRead)
            {
                this.closePort();
                this._deviceState = AcquisitionDeviceState.Uninitialized;
                return false;
            }

            totalReadSoFar = 0;
            // A 100 ms probe for any byte beyond the expected frame. Surplus data means framing is
            // off, so it is treated as failure. A timeout here is the success path.
            try
            {//see if there are more than expected bytes to expose a bug
                serialPort.ReadTimeout = 100;
                totalReadSoFar = serialPort.Read(response, 0, 1);
            }
            catch (System.TimeoutException) { }
            catch (Exception e)
            {
                this.closePort();
                this._deviceState = AcquisitionDeviceState.Uninitialized;
                this._lastError = e;
                return false;
            }

            if (totalReadSoFar >= 1)
            {
                this.closePort();
                this._deviceState = AcquisitionDeviceState.Uninitialized;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the desired batch mode framerate.
        /// </summary>
        /// <param name="times100MHz">Frame rate to be set.</param>
        /// <returns>Success or not</returns>
        private bool writeFrameRate(int times100MHz)
        {
            try
            {
                if (serialPort != null && serialPort.IsOpen)
                {
                    serialPort.Write("FRAMERATE " + times100MHz + "\n");
                    System.Threading.Thread.Sleep(100);
                    return this.clearInBuffer();
                }
            }
            catch (Exception ex)
            {
                this.closePort();
            }
            return false;
        }

        /// <summary>
        /// Clears the serial port buffers after a command.
        /// </summary>
        /// <returns>Always true.</returns>
        private bool clearInBuffer()
        {
            this.clearBuffers();
            return true;
        }

        /// <summary>
        /// Clears serial port buffers quietly.
        /// </summary>
        private void clearBuffers()
        {
            try
            {
                serialPort.DiscardInBuffer();
                serialPort.DiscardOutBuffer();
            }
            catch (Exception ex)
            {
                this.closePort();
            }

        }

        /// <summary>
        /// Sets the desired ADC delay (how much time MPX will wait before reading the current PD)
        /// </summary>
        /// <param name="sampleDelay">delay to be set</param>
        /// <returns>whether or not communication was successfull. NOTE: Successfull communication DOES NOT neccessarily mean that the parameter has been meaningfully sent. In fact, selected parameter may or may not be accepted and exception might be thrown, still communication may valid in such a case</returns>
        private bool sentSampleDelay(int sampleDelay)
        {
            try
            {
                if (serialPort != null && serialPort.IsOpen)
                {
                    serialPort.Write("SAMPLEDELAY " + sampleDelay + "\n");
                    System.Threading.Thread.Sleep(100);
                    return this.clearOutBuffer();
                }
            }
            catch (Exception ex)
            {
                this.closePort();
            }
            return false;
        }

        /// <summary>
        /// Clears the serial port buffers after a command.
        /// </summary>
        /// <returns>Always true.</returns>
        private bool clearOutBuffer()
        {
            this.clearBuffers();
            return true;
        }

        /// <summary>
        /// Retrieves returning information after a "script ver" command.
        /// </summary>
        /// <returns>A meaningful information about the connected device. IncompatibleDevice is returned when the device is incompatible.</returns>
        private BrisaVoDeviceVersion getDeviceVersion()
        {
            try
            {
                if (serialPort != null && serialPort.IsOpen)
                {
                    serialPort.Write("script ver");
                    System.Threading.Thread.Sleep(100);
                    char[] response = new char[200];
                    int actualBytesRead = 0, totalReadSoFar = 0;
                    try
                    {
                        serialPort.ReadTimeout = 10;
                        do
                        {
                            actualBytesRead = serialPort.Read(response, totalReadSoFar, response.Length - totalReadSoFar);
                            totalReadSoFar += actualBytesRead;
                        } while (totalReadSoFar < response.Length && actualBytesRead > 0);//response.Length is much more than enough no need to loop more than one but works any way offering a greater flexibility.
                    }
                    catch (System.TimeoutException) { }
                    catch (Exception ex)
                    {
                        this.closePort();
                        this._deviceState = AcquisitionDeviceState.Uninitialized;
                        this._lastError = ex;
                        return BrisaVoDeviceVersion.IncompatibleDevice;
                    }
                    //Sometimes we have an extra read and the response is appened with a skipped line. This fixes.
                    System.Threading.Thread.Sleep(100);
                    this.clearOutBuffer();
                    string buf = new string(response);
                    if (buf.Contains("#SN:"))
                    {
                        // The serial field is padded or cut to 10 characters starting at "#SN:".
                        // The 5 characters after "#SN:" are kept with every '0' removed. For
                        // example, "#SN:01230" becomes "123".
                        this.SerialNumber = buf.Substring(buf.IndexOf("#SN:"));
                        if (this.SerialNumber.Length < 10)
                            this.SerialNumber = this.SerialNumber.Insert(6, "0");
                        else
                            this.SerialNumber = this.SerialNumber.Substring(0, 10);
                        this.SerialNumber = this.SerialNumber.Substring(5, 5).Replace("0", string.Empty);
                    }
                    // Order matters: "Rev C" of Ver 2 must be tested before the generic "Ver 2"
                    // fallback.
                    if (buf.Contains("Ver 4"))
                    {
                        return BrisaVoDeviceVersion.MeX64V4;
                    }
                    if (buf.Contains("Ver 3"))
                    {
                        return BrisaVoDeviceVersion.MeX32V3;
                    }
                    if (buf.Contains("Ver 2") && buf.Contains("Rev C"))
                    {
                        return BrisaVoDeviceVersion.MeX32V3;
                    }
                    if (buf.Contains(ResourceStrings.LookupString(1965462924)))
                    {
                        return BrisaVoDeviceVersion.MeX32V2;
                    }
                    if (buf.Contains("Ver 2"))
                    {
                        return BrisaVoDeviceVersion.AnyCompatibleDevice;
                    }
                    return BrisaVoDeviceVersion.IncompatibleDevice;
                }
            }
            catch (Exception ex)
            {
                this.closePort();
            }
            return BrisaVoDeviceVersion.IncompatibleDevice;
        }

        /// <summary>
        /// Sets the gain amount on sampling.
        /// </summary>
        /// <param name="times100MHz">Desired gain amount. Keep 100 for default behavior.</param>
        /// <returns>if communication was successful.</returns>
        private bool writeGainValue(int times100MHz)
        {
            try
            {
                if (serialPort != null && serialPort.IsOpen)
                {
                    serialPort.Write("ADCMULT " + times100MHz + "\n");
                    System.Threading.Thread.Sleep(100);
                    return this.clearOutBufferWithResponse();
                }
            }
            catch (Exception ex)
            {
                this.closePort();
            }
            return false;
        }
        /// <summary>
        /// Clears the serial port buffers after a command.
        /// </summary>
        /// <returns>Always true.</returns>
        private bool clearOutBufferWithResponse()
        {
            this.clearBuffers();
            return true;
        }

        /// <summary>
        /// Handles one single frame effect
        /// </summary>
        /// <param name="singleFrame">one single frame</param>
        private void handleFrame(IDataFrame singleFrame)
        {
            // This is the index of the batch period the frame falls in: frame ticks divided by
            // ticks per period. At 25 FPS a period is 400000 ticks, so a frame stamped at 1000000
            // ticks belongs to period 2.
            long currentFullFrame = (long)(singleFrame.TimeStamp.Ticks / this.batchModeFrameDelay);
            if (currentFullFrame != lastTimeStamp)
            {
                IDataFrame possibleFullFrame = this.fullframeGenerator.Average();
                if (possibleFullFrame != null)
                {
                    //report full frame
                    addToUserFrameBuffer(possibleFullFrame);

                    //if previous wasnt complete, this is maybe one skipped
                    if (currentFullFrame - lastTimeStamp == 2 &&
                        this._totalFramesToUser < this._totalFramesReceived)
                    {
                        //insert skipped frame
                        fullframeGenerator = new FrameAccumulator(runSettings.DeviceSize.Height,
                                                                    runSettings.DeviceSize.Width,
                                                                    (long)((currentFullFrame - 1) * this.batchModeFrameDelay));
                        fullframeGenerator.Add(lastFullFrame);
                        fullframeGenerator.Add(singleFrame);
                        IDataFrame oldFull = this.fullframeGenerator.Average();
                        addToUserFrameBuffer(oldFull);
                    }
                }
                // Each new period gets a new accumulator stamped at the start of that period.
                // Frames are added to it only after the previous period has been averaged and
                // reported.
                this.fullframeGenerator = new FrameAccumulator(runSettings.DeviceSize.Height,
                                                                 runSettings.DeviceSize.Width,
                                                                 (long)(currentFullFrame * this.batchModeFrameDelay)); //replace the generator
                this.lastTimeStamp = currentFullFrame;
            }
            this.fullframeGenerator.Add(singleFrame);
            this.lastFullFrame = singleFrame;
        }

        /// <summary>
        /// Handles writing one single frame to user frame buffer
        /// </summary>
        /// <param name="singleFrame">one frame</param>
        private void addToUserFrameBuffer(IDataFrame singleFrame)
        {
            lock (this._userFrameBuffer)
            {
                this._userFrameBuffer.Enqueue(singleFrame);
                // The user buffer keeps at most BatchModeBufferSize frames and drops the oldest.
                // _totalFramesToUser still counts every frame added, which the skipped-period
                // check in handleFrame relies on.
                if (this._userFrameBuffer.Count > this.getRunSettings().BatchModeBufferSize)
                    this._userFrameBuffer.Dequeue();
                this._totalFramesToUser++;
            }
        }

        /// <summary>
        /// Generates frames from buffered bytes in <paramref name="response"/> regarding <paramref name="i"/> as the very begining and <paramref name="e"/> as the number of bytes available.
        /// </summary>
        /// <param name="response">The buffered response</param>
        /// <param name="i">The index where the first frame begins</param>
        /// <param name="e">The number of bytes available</param>
        /// <param name="sendTime">Time of sending the request to the device.</param>
        /// <param name="returnTime">Time of receiving the response from the device.</param>
        /// <returns>Actual number of bytes processed.</returns>
        private int internalRespond(byte[] response, int i, int e, long sendTime, long returnTime)
        {
            ushort[] su1; PixelFrame temp;
            int consumed = i;
            long timestamp = sendTime;
            // Only whole frames are decoded, and trailing partial bytes are left uncounted. When
            // fewer than one frame's bytes are present, nothing is decoded and 0 is returned, so
            // the division below never divides by zero.
            int numFrames = e / this.singleReadSize;
            if (numFrames == 0)
                return 0;
            // Frames within one response get evenly spaced timestamps between send and return
            // time. For example, 4 frames over 40000 ticks are stamped at sendTime, +10000, +20000
            // and +30000.
            long timestamp_inc = (returnTime - sendTime) / numFrames;
            Size sze = runSettings.DeviceSize;
            for (int k = 0; k < numFrames; k++)
            {
                su1 = new ushort[sze.Height * sze.Width];
                for (int rows = 0; rows < sze.Height; rows++)
                {
                    // With two bytes per sensel, the high nibble of the frame's second byte is
                    // cleared before decoding. This byte is the high byte of the frame's first
                    // little-endian sample, which carries the start-of-frame mark.
                    if (this.getRunSettings().BytesPerSensel == 2)
                        response[consumed + 1] &= 0x0F;
                    for (int cols = 0; cols < sze.Width; cols++)
                    {
                        int incrementByte = ((rows % sze.Height) * sze.Width) + (cols % sze.Width);
                        if (this.getRunSettings().BytesPerSensel == 2)
                        {
                            // Doubling converts the sensel index into a byte offset for 2-byte
                            // samples, which are read little-endian by BitConverter.
                            incrementByte += incrementByte;
                            su1[rows * sze.Width + cols] = BitConverter.ToUInt16(response, consumed + incrementByte);
                        }
                        else
                        {
                            su1[rows * sze.Width + cols] = response[consumed + incrementByte];
                        }
                    }
                }
                temp = new PixelFrame(sze.Width, sze.Height, su1, new DateTime(timestamp), this.getRunSettings().Gain, this.getRunSettings().Delay);
                    lock (this._internalFrameBuffer)
                    {
                        this._internalFrameBuffer.Enqueue(temp);
                        // The internal buffer is capped at INTERNAL_BUFFER_SIZE, and the oldest
                        // frame is dropped once the cap is exceeded.
                        if (this._internalFrameBuffer.Count > INTERNAL_BUFFER_SIZE)
                            this._internalFrameBuffer.Dequeue();
                    }
                this._totalFramesReceived++;
                if(this.getRunSettings().ReadingMode == MexReadingMode.Batch)
                    handleFrame(temp);
                timestamp += timestamp_inc;
                consumed += this.singleReadSize; 
            }
            return numFrames * this.singleReadSize;
        }

        /// <summary>
        /// Continuesly retrieves frames from the device and buffer the frames depending on ReadingMode setting.
        /// </summary>
        protected override void acquireData()
        {
            byte[] response = new byte[this.inputFrameSize];
            bool first = true;
            long sendTime = 0;
            long returnTime = 0;
            // overRuns is only incremented and never read.
            int overRuns = 0;// not an important parameter. It is to test whether or not delayThatIsAdded will cause heavy load on thread. It doesnt.
            while (this._deviceState == AcquisitionDeviceState.Started)
            {
                if (first) //send the request
                {
                    timeDLLWrapper.ResetTimer();
                    timeDLLWrapper.OnEnter();
                    SyncDateTime = DateTime.Now;
                    SyncSystemTime = (uint)(this.getRunSettings().TimeControl == MexTimeControl.Multimedia ? (int)TickTimer.TimeGetTime() : Environment.TickCount);
                    returnTime = 0;
                    DateTime tempSync = this.SyncDateTime;
                    sendTime = tempSync.AddMilliseconds(timeDLLWrapper.ElapsedMilliseconds).Ticks;
                    if(!this.writeCaptureByteCommand())
                    {
                        this._deviceState = AcquisitionDeviceState.Uninitialized;
                        this._lastError = new DeviceNotReadyException();
                        this.closePort();
                        return;
                    }
                }
                first = false;
                int incomingByteCount = 0;
                try
                {
                    serialPort.ReadTimeout = expectedWaitTime;
                }
                catch (Exception ex)
                {
                    this.closePort();
                    this._deviceState = AcquisitionDeviceState.Uninitialized;
                    this._lastError = ex;
                    break;
                }
                int consumed = 0;
                while (incomingByteCount < this.inputFrameSize)
                {
                    int freshIncomingBytes = 0;
                    try
                    {//if theoretical expected response time is not enough, we need to wait a little bit to get enough bytes.
                        freshIncomingBytes = serialPort.Read(response, incomingByteCount, this.inputFrameSize - incomingByteCount);
                        // This is a ring log of read sizes. The modulo wraps the index within the
                        // 10000-entry array, but the pointer itself keeps growing.
                        this.lostData[lostDataPointer++ % lostData.Length] = freshIncomingBytes;
                    }
                    catch (System.InvalidOperationException)
                    {
                        break;
                    }
                    catch (System.TimeoutException)//this is optional now as expected wait time gives us the exact time needed for the responce to arrive.
                    {
                    }
                    catch (Exception ex)
                    {
                        this.closePort();
                        this._deviceState = AcquisitionDeviceState.Uninitialized;
                        this._lastError = ex;
                        break;
                    }
                    incomingByteCount += freshIncomingBytes;
                    // A zero-byte read before the frame is complete gets one 10 ms grace wait. If
                    // nothing is pending after that wait, the read is abandoned as incomplete.
                    if (freshIncomingBytes <= 0 && incomingByteCount < this.inputFrameSize)//send has ended but not enough bytes have arrived so far, allow it to wait a little longer
                    {
                        System.Threading.Thread.Sleep(10);
                        try
                        {
                            if (serialPort.BytesToRead <= 0)// a smart check to see if any more bytes will arrive at all
                                break;
                        }
                        catch (Exception ex)
                        {
                            this.closePort();
                            this._deviceState = AcquisitionDeviceState.Uninitialized;
                            this._lastError = ex;
                            break;
                        }
                    }
                }
                overRuns++;
                bool bufferedProperly = false;
                // The name is inverted: true means the response is discarded. It is discarded when
                // it is short or when extra bytes follow it, because either way frame boundaries
                // can no longer be trusted.
                if (incomingByteCount < inputFrameSize) //if didnt get enough bytes
                    bufferedProperly = true;
                else //if there are still some more bytes to be read from shouldnt be
                    try
                    {
                        if (serialPort.BytesToRead > 0)
                            bufferedProperly = true;
                    }
                    catch (Exception)
                    {
                        this.closePort();
                        bufferedProperly = true;
                    }
                DateTime tempSend = this.SyncDateTime;
                returnTime = (tempSend.AddMilliseconds(timeDLLWrapper.ElapsedMilliseconds)).Ticks;
                if (bufferedProperly)
                {
                    //discard and continue
                    this.clearBuffers();
                    if (!this.writeCaptureByteCommand())
                    {
                        this._deviceState = AcquisitionDeviceState.Uninitialized;
                        this._lastError = new DeviceNotReadyException();
                        this.closePort();
                    }
                }
                else
                    if (this.getRunSettings().ReadingMode == MexReadingMode.Batch)
                        if (this.writeCaptureByteCommand())
                            internalRespond(response, consumed, incomingByteCount, sendTime, returnTime);
                        else
                        {
                            this._deviceState = AcquisitionDeviceState.Uninitialized;
                            this._lastError = new DeviceNotReadyException();
                            this.closePort();
                        }

                    else
                    {
                        // Outside batch mode the response is decoded even when the next request
                        // failed to send. The state is already Uninitialized at that point, so the
                        // loop ends afterwards.
                        if (!this.writeCaptureByteCommand())
                        {
                            this._deviceState = AcquisitionDeviceState.Uninitialized;
                            this._lastError = new DeviceNotReadyException();
                            this.closePort();
                        }
                        internalRespond(response, consumed, incomingByteCount, sendTime, returnTime);
                    }
                // The next response is timed from the moment this one returned, because the next
                // request has already been sent.
                sendTime = returnTime;
            }
            timeDLLWrapper.OnExit();
        }

        /// <summary>
        /// Sends the capture command to the device.
        /// </summary>
        /// <returns>False if the port is not open or writing fails.</returns>
        private bool writeCaptureByteCommand()
        {
            try
            {
                if (serialPort != null && serialPort.IsOpen)
                {
                    serialPort.Write("HI");
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                this.closePort();
                return false;
            }
        }
        #endregion

        #region IDevice overrides

        ///<summary>
        ///Connects the physical device and perform any other necessary configuration.
        ///</summary>
        ///<returns>Returns 0 if everything is fine. -1 otherwise.</returns>
        public override int initialize()
        {
            base.initialize();

            if (this._deviceState != AcquisitionDeviceState.Uninitialized)
            {
                this._lastError = new ImproperDeviceStateException();
                return -1;
            }

            singleReadSize = runSettings.DeviceSize.Height * runSettings.DeviceSize.Width * this.getRunSettings().BytesPerSensel;//calculate size of a single frame in bytes
            inputFrameSize = singleReadSize * this.getRunSettings().FramesPerRequest; //calculate the size of a full response
            // Expected read timeout in ms: frames × sensels × delay / 10000 plus a 50 ms margin.
            // With the defaults (4 frames, 32×32, delay 10) that is 4×1024×10/10000 = 4, and 4 +
            // 50 = 54 ms. The integer division truncates before the margin is added.
            expectedWaitTime = this.getRunSettings().FramesPerRequest * (runSettings.DeviceSize.Height * runSettings.DeviceSize.Width) * this.getRunSettings().Delay / 10000 + 50; //calculate expected response timer from actual variables
            this._deviceState = AcquisitionDeviceState.Initializing;
            try
            {
                this.closePort();
                
                serialPort = new SerialPort(this.getRunSettings().PortName, this.getRunSettings().BaudRate, this.getRunSettings().ParityType, this.getRunSettings().DataBits, this.getRunSettings().StopBitsType);
                serialPort.ReadBufferSize = this.getRunSettings().ReadBufferSize;
                serialPort.WriteBufferSize = this.getRunSettings().WriteBufferSize;
                serialPort.Open();
                // Leftover bytes are drained in 100 ms steps, up to 1000 times (about 100 s at
                // most), so later responses are not mixed with stale data.
                for (int i = 0; i < 1000; i++)
                {
                    System.Threading.Thread.Sleep(100); // wait until there are no bytes left
                    if (serialPort.BytesToRead <= 0)
                        break;
                    this.clearOutBuffer();
                }
                System.Threading.Thread.Sleep(100); 
                // Data still arriving after the drain means the port is streaming on its own and
                // cannot be used for commands.
                if (serialPort.BytesToRead > 0)
                {
                    this.closePort();
                    this._deviceState = AcquisitionDeviceState.Uninitialized;
                    this._lastError = new UnexpectedDeviceResponseException(ResourceStrings.LookupString(1965463104));
                    return -1;
                }
            }
            catch (Exception ex)
            {
                this.closePort();
                this._deviceState = AcquisitionDeviceState.Uninitialized;
                this._lastError = new DeviceNotReadyException();
                return -1;
            }

            this.deviceVersion = this.getDeviceVersion();
            if (this.deviceVersion == BrisaVoDeviceVersion.IncompatibleDevice)
            {
                this.closePort();
                this._deviceState = AcquisitionDeviceState.Uninitialized;
                this._lastError = new IncompatibleDeviceException();
                return -1;
            }

            if (!this.sentSampleDelay(this.getRunSettings().Delay))
            {
                this._deviceState = AcquisitionDeviceState.Uninitialized;
                this._lastError = new UnexpectedDeviceResponseException("Failed to set 'Sample Delay' to :" + this.getRunSettings().Delay);
                return -1;
            }

            if (!this.writeGainValue(this.getRunSettings().Gain))
            {
                this._deviceState = AcquisitionDeviceState.Uninitialized;
                this._lastError = new UnexpectedDeviceResponseException("Failed to set 'ADC Multiplier' to :" + this.getRunSettings().Gain);
                return -1;
            }

            // One frame per request is set first so the test capture in getFrame(1) reads exactly
            // one frame. The configured rate is restored afterwards.
            if (!this.writeFrameRate(1))
            { 
                this._deviceState = AcquisitionDeviceState.Uninitialized;
                this._lastError = new UnexpectedDeviceResponseException("Failed to set 'Frame Rate' to :");
                return -1;
            }

            if (!this.getFrame(1))
            {
                this._deviceState = AcquisitionDeviceState.Uninitialized;
                this._lastError = new UnexpectedDeviceResponseException(ResourceStrings.LookupString(1965463294));
                return -1;
            }

            if (!this.writeFrameRate(this.getRunSettings().FramesPerRequest))
            {
                this._deviceState = AcquisitionDeviceState.Uninitialized;
                this._lastError = new UnexpectedDeviceResponseException(ResourceStrings.LookupString(1965463256) + this.getRunSettings().FramesPerRequest);
                return -1;
            }

            if (this.getRunSettings().TimeControl == MexTimeControl.Standard)
            {
                timeDLLWrapper = new StopwatchTimer();
            }
            else
            {
                timeDLLWrapper = new TickTimer();
            }

            if (this.getRunSettings().ReadingMode == MexReadingMode.SingleFrame)
            {
                this.timeDLLWrapper.OnEnter();
                this.SyncDateTime = DateTime.Now;
                this.SyncSystemTime = (uint)(this.getRunSettings().TimeControl == MexTimeControl.Multimedia ? (int)TickTimer.TimeGetTime() : Environment.TickCount);
            }

            lastTimeStamp = 0;
            lastFullFrame = null;
            fullframeGenerator = new FrameAccumulator(runSettings.DeviceSize.Height, runSettings.DeviceSize.Width, 0);
            // Ticks per batch period: 10,000,000 ticks per second divided by FPS. 25 FPS gives
            // 400000 ticks.
            batchModeFrameDelay = 10000000.0 / this.getRunSettings().BatchModeFPS;
            
            this._deviceState = AcquisitionDeviceState.Initialized;
            return 0;
        }

        ///<summary>
        ///Disconnects the device and performs other configurations to switch the device to uninitialized state.
        ///</summary>
        ///<returns>Returns 0 if everything is fine. -1 otherwise.</returns>
        public override int disconnect()
        {
            if (this._deviceState != AcquisitionDeviceState.Initialized)
            {
                this._lastError = new ImproperDeviceStateException();
                return -1;
            }
            if (this.getRunSettings().ReadingMode == MexReadingMode.SingleFrame)
                this.timeDLLWrapper.OnExit();
            try
            {
                this._deviceState = AcquisitionDeviceState.Disconnecting;
                this.closePort();
                this._deviceState = AcquisitionDeviceState.Uninitialized;
            }
            catch (Exception ex) { }
            //It is not crucial, even if closing COM port throws an exception we leave the state to Uninitialized.
            return 0;
        }

        /// <summary>
        /// Finds all the BrisaVo acquisition devices attached to the host as COM ports.
        /// </summary>
        /// <param name="deviceSettings">Settings to probe each port with</param>
        /// <returns>Port names of the discovered devices, or null if none has been found.</returns>
        public static List<string> findAllDevices(BrisaVoSettings deviceSettings)
        {
            BrisaVoSettings initSettings = (BrisaVoSettings)deviceSettings.CloneSettings();
            string[] ports = SerialPort.GetPortNames();
            List<string> lstrPorts = new List<string>();
            if (ports == null || ports.Length <= 0)
            {
                return null;
            }
            foreach (string port in ports)
            {
                int error = -1;
                initSettings.PortName = port;
                try
                {
                    // Each port is probed with a full initialize and then disconnected. Only a
                    // port that initializes cleanly is listed. An empty list is returned as null.
                    BrisaVoDevice randomDevice = new BrisaVoDevice(initSettings);
                    error = randomDevice.initialize();
                    randomDevice.disconnect();
                }
                catch (Exception)
                {
                    error = -1;
                }
                if (error == 0)
                    lstrPorts.Add(port);
            }
            if (lstrPorts.Count() <= 0)
                return null;
            else
                return lstrPorts;
        }

        /// <summary>
        /// Retrieves a single frame from the device and returns it.
        /// </summary>
        /// <returns>Single frame</returns>
        internal override PixelFrame ReadRawFrame()
        {
            // The frame counters are reset on every single-frame read, even when the call then
            // fails the state check.
            this._totalFramesReceived = 0;
            this._totalFramesToUser = 0;
            
            if (this._deviceState != AcquisitionDeviceState.Initialized || this.getRunSettings().ReadingMode != MexReadingMode.SingleFrame)
            {
                this._lastError = new ImproperDeviceStateException();
                return null;
            }

            byte[] response = new byte[this.inputFrameSize];
            if (!this.writeCaptureByteCommand())
            {
                this._deviceState = AcquisitionDeviceState.Uninitialized;
                this._lastError = new DeviceNotReadyException();
                this.closePort();
                return null;
            }

            int totalBytesReceived = 0;
            int bytesInBuffer;
            try
            {
                serialPort.ReadTimeout = expectedWaitTime;
            }
            catch(Exception e)
            {
                this.closePort();
                this._deviceState = AcquisitionDeviceState.Uninitialized;
                this._lastError = new DeviceNotReadyException();
                return null;
            }
            while (totalBytesReceived < inputFrameSize)
            {
                bytesInBuffer = 0;
                try
                {
                    bytesInBuffer = serialPort.Read(response, totalBytesReceived, inputFrameSize - totalBytesReceived);
                }
                catch (System.TimeoutException) { }
                catch (Exception)
                {
                    this.closePort();
                    this._deviceState = AcquisitionDeviceState.Uninitialized;
                    this._lastError = new DeviceNotReadyException();
                    return null;
                }
                totalBytesReceived += bytesInBuffer;
                if (bytesInBuffer <= 0 && totalBytesReceived < inputFrameSize)
                {
                    System.Threading.Thread.Sleep(10);
                    try
                    {
                        if (serialPort.BytesToRead <= 0)
                            break;
                    }
                    catch (Exception)
                    {
                        this.closePort();
                        this._deviceState = AcquisitionDeviceState.Uninitialized;
                        this._lastError = new UnexpectedDeviceResponseException();
                        return null;
                    }
                }
            }


            if (totalBytesReceived != inputFrameSize)
            {
                this._lastError = new UnexpectedDeviceResponseException();
                return null;
            }
            try
            {
                if (serialPort.BytesToRead > 0)
                {
                    this._lastError = new UnexpectedDeviceResponseException();
                    return null;
                }
            }
            catch (Exception e)
            {
                this.closePort();
                this._deviceState = AcquisitionDeviceState.Uninitialized;
                this._lastError = new DeviceNotReadyException();
                return null;
            }
            DateTime sendTime = this.SyncDateTime;
            long returnTime = sendTime.AddMilliseconds(timeDLLWrapper.ElapsedMilliseconds).Ticks;
            // Send and return time are the same, so a single frame gets one timestamp with no
            // spread.
            internalRespond(response, 0, totalBytesReceived, returnTime, returnTime);
            return (PixelFrame)_internalFrameBuffer.Last();
        }
        
        /// <summary>
        /// Creats a new instance of <see cref="IDevice"/> based on this instance with the same settings.
        /// </summary>
        /// <returns>Newly created instance.</returns>
        public override IDevice CloneDevice()
        {
            return new BrisaVoDevice(this);
        }

        /// <summary>
        /// Gets a serial number from the device which is attached on the given com port. If anything goes wrong or shortcut fails during the process, then the empty string is returned.
        /// </summary>
        /// <param name="comPort">Windows style COM port on which BrisaVo is attached</param>
        public static string GetSerialNumber(string comPort)
        {
            return GetSerialNumber(comPort, 500);
        }

        /// <summary>
        /// Gets a serial number from the device which is attached on the given com port. If anything goes wrong or shortcut fails during the process, then the empty string is returned.
        /// </summary>
        /// <param name="maxTimeoutMs">How long to wait before discarding the connection.</param>
        /// <param name="comPort">Windows style COM port on which BrisaVo is attached</param>
        public static string GetSerialNumber(string comPort, int maxTimeoutMs)
        {
            // Open happens outside the try, so an open failure throws to the caller instead of
            // returning an empty string.
            SerialPort port = new SerialPort(comPort);
            port.Open();
            try
            {
                port.Write("script ver");
                // Wait before reading in up to two equal steps, stopping early once any byte is
                // pending. The default 500 ms gives two 250 ms steps.
                const int numStep = 2;//this is really 2
                int waitTimePerStep = maxTimeoutMs / numStep;
                char[] response = new char[200];
                int actualBytesRead = 0, totalReadSoFar = 0, waitStepIndex = 0;
                try
                {
                    port.ReadTimeout = 10;
                    do
                    {
                        System.Threading.Thread.Sleep(waitTimePerStep);
                        waitStepIndex++;
                    } while (port.BytesToRead == 0 && waitStepIndex < numStep);
                    do
                    {
                        actualBytesRead = port.Read(response, totalReadSoFar, response.Length - totalReadSoFar);
                        totalReadSoFar += actualBytesRead;
                    } while (totalReadSoFar < response.Length && actualBytesRead > 0);//response.Length is much more than enough no need to loop more than one but works any way offering a greater flexibility.
                }
                catch (System.TimeoutException) { }
                string buf = new string(response);
                if (buf.Contains("#SN:"))
                {
                    string SN = buf.Substring(buf.IndexOf("#SN:"));
                    if (SN.Length < 10)
                        SN = SN.Insert(6, "0");
                    else
                        SN = SN.Substring(0, 10);
                    return SN.Substring(5, 5).Replace("0", string.Empty);
                }
            }
            finally
            {
                port.Close();
            }
            return string.Empty;
        }

        #endregion

        #region IMxSerializable implementation

        
        /// <summary>
        /// Internal usage for cross platform serialization
        /// </summary>
        /// <param name="info">Object to be serialized</param>
        /// <param name="type">Context for serialization</param>
        public override void GetObjectData(MxSerializationInfo info, MxSerializationType type)
        {
            base.GetObjectData(info, type);
            info.AddValue("SerialNumber", this.SerialNumber);
        }

        #endregion
    }
}
