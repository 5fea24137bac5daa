using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Common;
using TelnoRen.Model.Common;
using TelnoRen.Model.Interfaces;
using Castle.ActiveRecord;

namespace TelnoRen.Model.Persistence.DB.Entities.ForcePlate
{
    /// <summary>
    /// Fixed-capacity buffer per channel; each channel is a RingDataVector of Capacity, so older
    /// samples are assumed to be dropped once it fills. All public members lock on the instance
    /// itself.
    /// </summary>
    public class ForcePlateDataRingBuffer : IForcePlateData
    {
        /// <summary>
        /// Initializes a new buffer large enough to hold the given duration at the given sample rate.
        /// </summary>
        /// <param name="sampleFrequency">The number of samples per second.</param>
        /// <param name="bufferDuration">The amount of time the buffer must cover.</param>
        public ForcePlateDataRingBuffer(int sampleFrequency, TimeSpan bufferDuration)
            : this(Convert.ToInt32(sampleFrequency * bufferDuration.TotalSeconds))
        {
        }

        /// <summary>
        /// Initializes a new buffer with the specified capacity.
        /// </summary>
        /// <param name="capacity">The number of elements to maintain in the buffer.</param>
        public ForcePlateDataRingBuffer(int capacity)
        {
            ChannelData = new Dictionary<int, RingDataVector>();
            Capacity = capacity;
        }

        /// <summary>
        /// Contains the data for processing, so that the amount of data contained
        /// here is fixed by Capacity.  Because we need to keep access to the full 
        /// raw force plate data, we keep a ForcePlateDataBuffer in the database.
        /// </summary>
        [HasMany(ColumnKey = "Id", Index = "Channel", Element = "HardwareData", Cascade = ManyRelationCascadeEnum.All)]
        protected IDictionary<int, RingDataVector> ChannelData { get; set; }

        /// <summary>
        /// For thread synchronization.
        /// </summary>
        public object SyncRoot { get { return this; } }

        /// <summary>
        /// The number of elements to maintain in the buffer.
        /// </summary>
        public int Capacity { get; private set; }

        /// <summary>
        /// The person to whom this data belongs.
        /// </summary>
        public Student Owner { get; set; }

        /// <summary>
        /// The type of hardware that generated this data.
        /// </summary>
        public virtual ForcePlateDeviceType ForcePlateType { get; set; }

        private IForcePlateData m_MostRecentUpdate;
        public IForcePlateData MostRecentUpdate { 
            get { return m_MostRecentUpdate; } 
            set { 
                // Stores a copy, so later changes to the passed-in data do not show through this
                // property.
                m_MostRecentUpdate = (value != null) ? value.Clone() : null; 
            } 
        }

        public double PersonWeight { get; set; }

        IForcePlateData IForcePlateData.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// The channels represented by this data.
        /// </summary>
        public ReadOnlyCollection<int> Channels {
            get {
                List<int> channels;
                lock (SyncRoot) {
                    channels = new List<int>();
                    foreach (int channel in ChannelData.Keys)
                    {
                        channels.Add(channel);
                    }
                    // Returns a snapshot of the keys taken under the lock, so callers can iterate
                    // while other threads add or clear channels.
                    return new ReadOnlyCollection<int>(channels);
                }
            }
        }

        /// <summary>
        /// The number of data points in each channel.
        /// </summary>
        public int Count { get; protected set; }
        

        /// <summary>
        /// Retrieve the data for a channel.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public IDataVector GetData(int channel)
        {
            lock (SyncRoot)
            {
                if (ChannelData.ContainsKey(channel))
                {
                    var rdv = ChannelData[channel];
                    // Returns what the ring vector yields as a plain vector; an unknown channel
                    // gives null, unlike ForcePlateDataBuffer, which gives an empty vector.
                    return rdv.GetVector();
                }
                return null;
            }
        }

        /// <summary>
        /// Gets all the data as a DataBuffer.
        /// </summary>
        /// <returns></returns>
        public IForcePlateData GetData()
        {
            lock (SyncRoot)
            {
                var data = new ForcePlateDataBuffer();
                // Re-entrant lock: Channels and GetData take the same monitor, which is legal for
                // the thread already holding it.
                foreach (int channel in Channels)
                {
                    var dv = GetData(channel);
                    data.AddData(channel, dv);
                }
                data.MostRecentUpdate = MostRecentUpdate;
                data.PersonWeight = PersonWeight;
                return data;
            }
        }

        /// <summary>
        /// Limit data to an interval.
        /// </summary>
        /// <param name="interval"></param>
        /// <returns></returns>
        public IForcePlateData GetInterval(TimeInterval interval)
        {
            lock (SyncRoot)
            {
                // An empty buffer throws rather than returning an empty result.
                if (Channels.Count == 0 || Count == 0)
                {
                    throw new Exception("Can't find interval, because there are no channels and no data.");
                }

                var interv = new ForcePlateDataBuffer();
                foreach (int channel in Channels)
                {
                    // Channel lists come from the same locked snapshot, so GetData here never
                    // returns null.
                    var fdv = GetData(channel);
                    var ss = fdv.GetInterval(interval);
                    interv.AddData(channel, ss);
                }
                // MostRecentUpdate is not carried into the interval result, unlike GetData().
                interv.PersonWeight = PersonWeight;
                return interv;
            }
        }

        /// <summary>
        /// Adds data for the given channel.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="data"></param>
        public void AddData(int channel, IDataVector data)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (channel < 0) throw new ArgumentException("Channel must be non-negative", "channel");
            lock (SyncRoot)
            {
                RingDataVector fdv = null;
                if (ChannelData.ContainsKey(channel))
                {
                    fdv = ChannelData[channel];
                }
                if (fdv == null)
                {
                    // A new channel gets its own ring of the same Capacity, so every channel holds
                    // at most Capacity samples.
                    fdv = new RingDataVector(Capacity);
                    ChannelData[channel] = fdv;
                }

                fdv.AddRange(data);
                ChannelData[channel] = fdv;
                // Count is the longest channel, clamped to Capacity. With Capacity 2500, adding
                // 3000 samples gives 2500.
                Count = Math.Min(Math.Max(Count, fdv.Count), Capacity);
            }
        }

        /// <summary>
        /// Adds the data in data to the existing data.
        /// </summary>
        /// <param name="data"></param>
        public void AddData(IForcePlateData data)
        {
            lock (SyncRoot)
            {
                // Holding the lock for the whole loop keeps the batch atomic with respect to other
                // callers on this buffer.
                foreach (int channel in data.Channels)
                    AddData(channel, data.GetData(channel));
            }
        }

        public void SetData(int channel, int index, DataInfo? element)
        {
            if (channel < 0) throw new ArgumentException("Must be positive channel value.", "channel");
            // GetData(channel) returns null for an unknown channel, so this check runs before the
            // lock.
            if ((index < 0) || (index > GetData(channel).Count)) throw new ArgumentException("Index out of range.", "index");

            if (element == null) throw new ArgumentNullException("element", "element.HasValue must return true");

            lock (SyncRoot)
            {
                // The indexer throws KeyNotFoundException if the channel was cleared between the
                // check and this line.
                var fdv = ChannelData[channel];
                fdv.Set(index, element.Value);
            }
        }

        public void ClearChannel(int channel)
        {
            lock (SyncRoot)
            {
                ChannelData.Remove(channel);
                Count = 0;
                foreach (RingDataVector fdv in ChannelData.Values)
                {
                    Count = Math.Min(Math.Max(Count, fdv.Count), Capacity);
                }
            }
        }

        public void ClearChannels()
        {
            lock (SyncRoot)
            {
                ChannelData.Clear();
                Count = 0;
            }
        }

        /// <summary>
        /// Copy the contents of the SensorBuffer.
        /// </summary>
        /// <returns></returns>
        public IForcePlateData Clone()
        {
            lock (SyncRoot)
            {
                // The clone uses the same Capacity, so further appends keep behaving the same.
                ForcePlateDataRingBuffer clone = new ForcePlateDataRingBuffer(Capacity);
                foreach (int channel in Channels)
                    clone.AddData(channel, GetData(channel));
                clone.MostRecentUpdate = MostRecentUpdate;
                clone.PersonWeight = PersonWeight;
                return clone;
            }
        }
    }
}
