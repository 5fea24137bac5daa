/*
 * Stores force plate samples per channel in a dictionary of DataVector, with every access locked
 * on the instance itself. Data enters through AddData, which appends to a channel's vector and
 * raises Count to the longest channel seen. GetInterval and Clone build new instances by re-adding
 * each channel's data. The whole object is written with BinaryFormatter, either to a supplied path
 * or to one FileStorage builds from a student, session and take time, and read back through a
 * redirecting binder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers.Helpers;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Persistence.FileStorage.ForcePlate
{
    /// <summary>
    /// BinaryFormatter writes every field, including _mostRecentUpdate and the auto-property
    /// backing fields, so any object held in MostRecentUpdate must itself be serializable for
    /// saving to succeed.
    /// </summary>
    [Serializable]
    public class ForcePlateData : IForcePlateData
    {
        private IForcePlateData _mostRecentUpdate;

        public ForcePlateData()
        {
            ChannelData = new Dictionary<int, DataVector>();
        }

        private int id { get; set; }
        /// <summary>
        /// Keys are channel numbers; AddData only ever adds non-negative keys.
        /// </summary>
        private IDictionary<int, DataVector> ChannelData { get; set; }

        public IForcePlateData MostRecentUpdate
        {
            get { return _mostRecentUpdate; }
            // Stores value.Clone() rather than the caller's reference; assigning null clears the
            // field.
            set { _mostRecentUpdate = value != null ? value.Clone() : null; }
        }

        public double PersonWeight { get; set; }

        /// <summary>
        /// Holds the largest channel length AddData has reached, not a per-channel or total sample
        /// count.
        /// </summary>
        public int Count { get; protected set; }

        public ForcePlateDeviceType ForcePlateType
        {
            get;
            set;
        }

        IForcePlateData IForcePlateData.MostRecentUpdate
        {
            get { return MostRecentUpdate; }
            set { MostRecentUpdate = value; }
        }

        /// <summary>
        /// Throws when there are no channels or Count is zero. The copy receives each channel's
        /// slice plus id and PersonWeight, but not MostRecentUpdate or ForcePlateType. The nested
        /// calls to Channels and GetData lock SyncRoot again, which is allowed because Monitor
        /// locks are reentrant.
        /// </summary>
        public IForcePlateData GetInterval(TimeInterval interval)
        {
            lock (SyncRoot)
            {
                // Check that there are channels and data
                if (Channels.Count == 0 || Count == 0)
                {
                    throw new Exception("Can't find interval, because there are no channels and no data.");
                }

                var data = new ForcePlateData();
                foreach (int ch in Channels)
                {
                    IDataVector allData = GetData(ch);
                    IDataVector intervalData = allData.GetInterval(interval);
                    data.AddData(ch, intervalData);
                }

                data.id = id;
                data.PersonWeight = PersonWeight;

                return data;
            }
        }

        /// <summary>
        /// Returns a snapshot of the keys taken under the lock, so callers can iterate it while
        /// other threads add channels.
        /// </summary>
        public ReadOnlyCollection<int> Channels
        {
            get
            {
                lock (SyncRoot)
                {
                    var channels = new List<int>();
                    foreach (int channel in ChannelData.Keys)
                        channels.Add(channel);
                    return new ReadOnlyCollection<int>(channels);
                }
            }
        }

        public IForcePlateData GetData()
        {
            return this;
        }
        /// <summary>
        /// An unknown channel yields a new empty DataVector that is not stored, so anything added
        /// to it is lost.
        /// </summary>
        public virtual IDataVector GetData(int channel)
        {
            lock (SyncRoot)
            {
                return ChannelData.ContainsKey(channel)
                    ? ChannelData[channel]
                    : new DataVector();
            }
        }
        /// <summary>
        /// Appends to the channel's vector, creating it on first use. Example: with Count 12 and
        /// channel 3 holding 10 samples, adding 5 to channel 3 makes it 15 long and Count becomes
        /// 15.
        /// </summary>
        public void AddData(int channel, IDataVector data)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (channel < 0) throw new ArgumentException("Channel must be non-negative", "channel");

            lock (SyncRoot)
            {
                DataVector dataVector = null;
                if (ChannelData.ContainsKey(channel))
                {
                    dataVector = ChannelData[channel];
                }
                // Create new channel
                if (dataVector == null)
                {
                    dataVector = new DataVector();
                    ChannelData[channel] = dataVector;
                }

                //Add data
                dataVector.AddRange(data);

                //update ChannnelData
                ChannelData[channel] = dataVector;

                // Set Count
                Count = Math.Max(Count, dataVector.Count);
            }
        }
        /// <summary>
        /// The index may equal the channel's current length, because the bound check uses &gt;.
        /// Validation runs before the lock is taken, and a channel with no vector is silently
        /// ignored.
        /// </summary>
        public void SetData(int channel, int index, DataInfo? element)
        {
            if (channel < 0) throw new ArgumentException("Must be positive channel value.", "channel");
            if (index < 0 || index > GetData(channel).Count) throw new ArgumentException("Index out of range.", "index");
            if (!element.HasValue) throw new ArgumentNullException("element", "element.HasValue must return true");

            lock (SyncRoot)
            {
                if (ChannelData.ContainsKey(channel))
                {
                    ChannelData[channel].Set(index, element.Value);
                }
            }
        }
        /// <summary>
        /// Merges every channel of data into this instance, then keeps a clone of data as
        /// MostRecentUpdate.
        /// </summary>
        public void AddData(IForcePlateData data)
        {
            lock (SyncRoot)
            {
                foreach (int channel in data.Channels)
                {
                    AddData(channel, data.GetData(channel));
                }

                MostRecentUpdate = data;
            }
        }
        /// <summary>
        /// The explicit interface member exposes the private Clone.
        /// </summary>
        IForcePlateData IForcePlateData.Clone()
        {
            return Clone();
        }
        public void ClearChannel(int channel)
        {
            lock (SyncRoot)
            {
                ChannelData.Remove(channel);
            }
        }

        public void ClearChannels()
        {
            lock (SyncRoot)
            {
                ChannelData.Clear();
            }
        }

        /// <summary>
        /// Every method locks the instance itself, so outside code that locks the same object takes
        /// part in this synchronization.
        /// </summary>
        private object SyncRoot
        {
            get { return this; }
        }

        /// <summary>
        /// Channel samples are copied into fresh vectors through AddRange, and Count is rebuilt by
        /// AddData. MostRecentUpdate is cloned again by its setter. id and ForcePlateType are not
        /// copied.
        /// </summary>
        private IForcePlateData Clone()
        {
            lock (SyncRoot)
            {
                var data = new ForcePlateData();
                foreach (int channel in Channels)
                {
                    data.AddData(channel, GetData(channel));
                }

                data.MostRecentUpdate = MostRecentUpdate;
                data.PersonWeight = PersonWeight;
                return data;
            }
        }

        /// <summary>
        /// Serializes the data to the supplied file path.
        /// </summary>
        public void SaveDataToDisk(string filepath)
        {
            // The success flag is discarded, so the only trace of a failure is the error log
            // entry.
            TrySaveDataToDisk(filepath);
        }

        /// <summary>
        /// Any exception during opening or serialization is logged and turned into false, so
        /// callers never see it thrown.
        /// </summary>
        private bool TrySaveDataToDisk(string filepath)
        {
            try
            {
                Log.Info("Serializing force plate data to file " + filepath);
                
                using (var trace = ProfilingHelper.Create(null, "SerializeFPData"))
                {
                    var ffp = new FileInfo(filepath);
                    using (Stream stream = ffp.OpenWrite())
                    {
                    var formatter = new BinaryFormatter();
                        formatter.Serialize(stream, this);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Serializing of forceplatedata failed: " + ex);
                return false;
            }
        }

        /// <summary>
        /// Generates path for force plate data, saves data to disk and returns the path where data was saved.
        /// </summary>
        public string SaveDataToDisk(IStudent student, ISession session, DateTime takeDateTime)
        {
            // Returns null when student or session is null or when the save fails; otherwise it
            // returns the path that was written.
            if (student != null && session != null)
            {
                string fpDataPath = FileStorage.GetAndCreateForcePlateDataPath(student, session, takeDateTime);
                return TrySaveDataToDisk(fpDataPath) ? fpDataPath : null;
            }

            return null;
        }

        /// <summary>
        /// Returns null when the file is missing or when reading fails. A failing cast is included,
        /// because it happens inside the try block.
        /// </summary>
        public static IForcePlateData LoadDataFromFile(string filepath)
        {
            if (File.Exists(filepath))
            {
                try
                {
                    FileInfo ffp = new FileInfo(filepath);
                    using (FileStream fs = ffp.OpenRead())
                    {
                        // The binder refuses types from libraries the file was not written with.
                        BinaryFormatter bf = new BinaryFormatter { Binder = new RedirectSerializationBinder() };
                        // The cast requires the file's root object to be a ForcePlateData.
                        return (ForcePlateData)bf.Deserialize(fs);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Deserialization of file: " + filepath + " failed.\n" + ex);
                    return null;
                }
            }
            Log.Warn("Deserialization of forceplatedata failed. File does not exist");
            return null;
        }
    }

    /// <summary>
    /// Serializable record of one channel: its number, its samples as value-time pairs, and a unit
    /// string.
    /// </summary>
    [Serializable]
    public struct SerializableForcePlateChannelData
    {
        public int Channel;
        public List<SerializableForcePlateSample> Data;
        public string Unit;
    }

    [Serializable]
    public struct SerializableForcePlateSample
    {
        public Double Value;
        public TimeSpan Time;
    }
}
