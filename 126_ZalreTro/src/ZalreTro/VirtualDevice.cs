/*
 * Simulates an acquisition device by replaying frames from VirtualSource objects held in its
 * settings. Sources can be added or removed only while the device is Uninitialized. initialize
 * resets every source in the run settings and moves the device to Initialized. acquireData loops
 * while the state is Starting or Started: it pulls frames from the active source, may add noise,
 * stamps evenly spaced times and queues the frames in the shared user frame buffer. ReadRawFrame
 * takes a single frame from the active source of Settings instead.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace ZalreTro
{
    /// <summary>
    /// Represents virtual device.
    /// </summary>
    [ClassId("BF336C37-CA96-4d62-AEBB-0AE419B7BDFA")]
    [SerializationVersion(1)]
    public class VirtualDevice : AAcquisitionDevice, IMxSerializable
    {
        public new VirtualDeviceSettings Settings
        {
            get
            {
                return (VirtualDeviceSettings)settings;
            }
            set
            {
                settings = value;
            }
        }

        protected new VirtualDeviceSettings RunSettings
        {
            get
            {
                return (VirtualDeviceSettings)runSettings;
            }
        }

        private List<PixelFrame[]> currFrame;

        /// <summary>
        /// Random number generator.
        /// </summary>
        private static Random rnd = new Random();

        #region Public methods

        public void AddSource(VirtualSource source)
        {
            if (DeviceState != AcquisitionDeviceState.Uninitialized)
            {
                throw new ImproperDeviceStateException("Can not add source when device is not in Uninitialized state.");
            }

            int newLength;

            // Appending copies the old array into a new one that is one element longer, with the
            // new source last; a null list starts a one-element array.
            if (Settings.Sources == null)
            {
                newLength = 1;
            }
            else
            {
                newLength = 1 + Settings.Sources.Length;
            }

            VirtualSource[] newSources = new VirtualSource[newLength];

            if (newLength > 1)
            {
                Array.Copy(Settings.Sources, newSources, Settings.Sources.Length);
            }

            newSources[newSources.Length - 1] = source;

            Settings.SetSources(newSources);

            if (Settings.ActiveSourceNum < 0)
            {
                Settings.ActiveSourceNum = 0;
            }
        }

        public void RemoveSource(int ind)
        {
            if (DeviceState != AcquisitionDeviceState.Uninitialized)
            {
                throw new ImproperDeviceStateException("Can not remove source when device is not in Uninitialized state.");
            }

            if (Settings.Sources == null || Settings.Sources.Length == 0)
            {
                throw new InvalidOperationException("There are no sources that can be removed.");
            }

            if (ind >= Settings.Sources.Length || ind < 0)
            {
                throw new IndexOutOfRangeException("There is no source " + ind + " that can be removed.");
            }

            // Builds a shorter array without index ind. For three sources and ind 1, the first
            // copy takes element 0 and the second copies element 2 into slot 1. SetSources then
            // resets the active index to 0 when it lies past the end, or to -1 when no sources
            // remain.
            VirtualSource[] newSources = new VirtualSource[Settings.Sources.Length - 1];

            if (ind > 0)
            {
                Array.Copy(Settings.Sources, newSources, ind);
            }

            if (ind < Settings.Sources.Length - 1)
            {
                Array.Copy(Settings.Sources, ind + 1, newSources, ind, newSources.Length - ind);
            }

            Settings.SetSources(newSources);
        }

        public bool RemoveSource(string name)
        {
            // Removes only the first source whose Name equals name and returns false when none
            // matches; it goes through RemoveSource(int), so the same state rule applies.
            for (int i = 0; i < Settings.Sources.Length; ++i)
            {
                VirtualSource src = Settings.Sources[i];

                if (src != null && src.Name.Equals(name))
                {
                    RemoveSource(i);

                    return true;
                }
            }

            return false;
        }

        #endregion

        #region 'VirtualDevice' methods

        public VirtualDevice(VirtualDeviceSettings vds)
            : base(vds)
        {
            currFrame = new List<PixelFrame[]>();
        }

        protected VirtualDevice(MxSerializationInfo info, MxSerializationType type)
            : base(info, type)
        {
            // Data holding a PixelFrame array under Sources_bin becomes one source named source_1,
            // added through AddSource, so the Uninitialized state rule applies here too.
            if (info.ContainsName("Sources_bin"))
            {
                PixelFrame[] df = (PixelFrame[])info.GetValue("Sources_bin");
                VirtualSource vs = new VirtualSource("source_1", df);

                AddSource(vs);
            }
        }

        protected VirtualDevice(VirtualDevice vd)
            :base(vd)
        {
            currFrame = new List<PixelFrame[]>();

            for (int i = 0; i < currFrame.Count; ++i)
            {
                PixelFrame[] temp = vd.currFrame[i];
                currFrame[i] = new PixelFrame[temp.Length];

                for (int j = 0; j < temp.Length; ++j)
                {
                    currFrame[i][j] = (PixelFrame)vd.currFrame[i][j].Clone();
                }
            }
        }

        public override IDevice CloneDevice()
        {
            return new VirtualDevice(this);
        }

        /// <summary>
        /// Initializes the device and resets all virtual sources.
        /// </summary>
        /// <returns>0 on success, otherwise the error code of the base initialization.</returns>
        public override int initialize()
        {
            // A non-zero base result is returned unchanged, and the sources are not reset.
            int ret = base.initialize();

            if (ret != 0)
            {
                return ret;
            }

            // Each source goes back to its first frame, so every run replays from the start.
            foreach (VirtualSource vs in RunSettings.Sources)
            {
                vs.init();
            }

            _deviceState = AcquisitionDeviceState.Initialized;

            return 0;
        }

        public override int disconnect()
        {
            _deviceState = AcquisitionDeviceState.Uninitialized;

            return 0;
        }

        internal override PixelFrame ReadRawFrame()
        {
            // Uses the active source of Settings, while acquireData uses RunSettings; returns null
            // when there is no active source.
            VirtualSource vs = Settings.ActiveSource;

            if (vs == null)
            {
                return null;
            }

            return vs.NextFrame();
        }

        /// <summary>
        /// Procedure of data acquisition implemented as series of dummy cycles
        /// that are slept to emulate delays characteristic of real-world device.
        /// </summary>
        protected override void acquireData()
        {
            VirtualSource vs = RunSettings.ActiveSource;
            // The frame period in 100 ns ticks, the unit compared below: at 25 FPS, 1e7 / 25 =
            // 400000 ticks, which is 40 ms.
            int frameDurationMicros = (int)(1e7 / runSettings.BatchModeFPS);
            DateTime start = DateTime.Now;
            // At 25 FPS this gives 400000 / 1000 / 2 = 200 ms, with a floor of 15 ms, so each
            // wake-up enqueues the frames that came due meanwhile, about five at 25 FPS.
            int sleepTimeMs = Math.Max(15, (int)frameDurationMicros / 1000 / 2);
            int localIndex = 0;
            
            while (_deviceState == AcquisitionDeviceState.Started || _deviceState == AcquisitionDeviceState.Starting)
            {
                // Frame n is due once n periods have passed since start, so a late wake-up
                // produces several frames in a row.
                while (DateTime.Now.Subtract(start).Ticks > ((long)frameDurationMicros * localIndex))
                {
                    PixelFrame df = (vs == null
                        ? null : vs.NextFrame());

                    if (df == null)
                    {
                        // A missing active source, or one with no frames, stops acquisition with
                        // this exception.
                        throw new UnexpectedDeviceResponseException("Active source is not initialized properly!");
                    }

                    if (RunSettings.AddNoise)
                    {
                        df = addNoise(df, RunSettings.NoiseRange);
                    }

                    // Time stamps follow the schedule, start plus n periods, rather than the
                    // moment the frame was made, so they stay evenly spaced.
                    df.SetTimeStamp(start.AddTicks((long)frameDurationMicros * localIndex));

                    // Enqueue happens under a lock on the buffer object, and readers must lock the
                    // same object.
                    lock (_userFrameBuffer)
                    {
                        _userFrameBuffer.Enqueue(df);
                    }

                    localIndex++;
                }

                Thread.Sleep(sleepTimeMs);
            }
        }

        ///<summary>
        ///Adds pseudorandom noise to specified frame 
        ///</summary>
        private static PixelFrame addNoise(PixelFrame df, int range)
        {
            if (range <= 0)
            {
                return df;
            }

            for (int h = 0; h < df.Height; h++)
            {
                for (int w = 0; w < df.Width; w++)
                {
                    // Noise lies between -(range / 2) and range - 1 - range / 2, so a range of 10
                    // gives -5 to 4.
                    short noise = (short)(rnd.Next() % range - (range >> 1));

                    // A negative noise that would take the pixel below zero is dropped, so a value
                    // of 3 with noise -5 stays 3.
                    if (noise < -df.getData(w, h))
                    {
                        noise = 0;
                    }

                    df.setData(w, h, (ushort)(df.getData(w, h) + noise));
                }
            }
            return df;
        }

        #endregion

        #region IMxSerializable Members

        public override void GetObjectData(MxSerializationInfo info, MxSerializationType type)
        {
            base.GetObjectData(info, type);
        }

        #endregion
    }
}
