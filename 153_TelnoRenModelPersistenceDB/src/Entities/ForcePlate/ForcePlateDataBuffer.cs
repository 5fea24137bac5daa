/*
 * Holds force plate samples for each channel in an unbounded dictionary of DataVector objects, and
 * every mutating or reading method locks on the instance itself. AddData appends to a channel and
 * creates that channel's vector on first use, and Count follows the longest channel seen so far.
 * GetInterval and Clone build new buffers by replaying each channel through AddData, using the
 * Channels snapshot and GetData. MostRecentUpdate stores a clone of what is assigned, and merging
 * another data set through AddData sets it after the merge.
 */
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
    public class ForcePlateDataBuffer : IForcePlateData
    {
        /// <summary>
        /// Contains the data for each channel.
        /// </summary>
        protected virtual IDictionary<int, DataVector> ChannelData { get; private set; }

        /// <summary>
        /// Initializes a new, empty buffer.
        /// </summary>
        public ForcePlateDataBuffer() {
            // Starts empty, so Channels is empty and GetInterval throws until some data is added.
            ChannelData = new Dictionary<int, DataVector>();
        }

        /// <summary>
        /// For thread synchronization.
        /// </summary>
        public object SyncRoot { get { return this; } }

        private IForcePlateData m_MostRecentUpdate;
        public virtual IForcePlateData MostRecentUpdate { 
            get {
                return m_MostRecentUpdate;
            } 
            set { 
                // Keeps the result of value.Clone() instead of the passed reference; assigning
                // null clears it.
                m_MostRecentUpdate = (value != null) ? value.Clone() : null; 
            }
        }

        public double PersonWeight { get; set; }

        /// <summary>
        /// The number of data points in each channel.
        /// </summary>
        public int Count { get; protected set; }

        public ForcePlateDeviceType ForcePlateType { get; set; }

        public virtual IForcePlateData GetInterval(TimeInterval interval)
        {
            lock (SyncRoot)
            {
                // Throws when there are no channels, and also when channels exist but Count is
                // still zero.
                if (Channels.Count == 0 || Count == 0)
                {
                    throw new Exception("Can't find interval, because there are no channels and no data.");
                }

                // The result is a fresh buffer that carries over only PersonWeight, not
                // MostRecentUpdate or ForcePlateType.
                var interv = new ForcePlateDataBuffer();
                foreach (int channel in Channels)
                {
                    var fdv = GetData(channel);
                    var ss = fdv.GetInterval(interval);
                    interv.AddData(channel, ss);
                }
                interv.PersonWeight = PersonWeight;
                return interv;
            }
        }

        /// <summary>
        /// The channels represented by this data.
        /// </summary>
        public virtual ReadOnlyCollection<int> Channels {
            get {
                List<int> channels;
                // Keys are copied into a new list under the lock, so callers can iterate the
                // snapshot while other threads add or remove channels.
                lock (SyncRoot) {
                    channels = new List<int>();
                    foreach (int channel in ChannelData.Keys)
                    {
                        channels.Add(channel);
                    }
                    return new ReadOnlyCollection<int>(channels);
                }
            }
        }

        public virtual IForcePlateData GetData()
        {
            // Returns this instance itself, not a copy.
            return this;
        }

        /// <summary>
        /// Retrieve the data for a channel.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public virtual IDataVector GetData(int channel)
        {
            lock (SyncRoot)
            {
                if (ChannelData.ContainsKey(channel))
                {
                    return ChannelData[channel];
                }
                // An unknown channel yields a new empty DataVector that is not stored, so reading
                // never creates a channel.
                return new DataVector();
            }
        }

        /// <summary>
        /// Adds data for the given channel.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="data"></param>
        public virtual void AddData(int channel, IDataVector data)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (channel < 0) throw new ArgumentException("Channel must be non-negative", "channel");
            lock (SyncRoot)
            {
                DataVector fdv = null;
                if (ChannelData.ContainsKey(channel))
                {
                    fdv = ChannelData[channel];
                }
                // First data for a channel creates its vector and registers it before appending.
                if (fdv == null)
                {
                    fdv = new DataVector();
                    ChannelData[channel] = fdv;
                }

                fdv.AddRange(data);
                ChannelData[channel] = fdv;
                // Count keeps the longest channel. For example, with Count at 100, if fdv.Count is
                // 110 after AddRange, Count becomes 110; a shorter channel leaves it unchanged.
                Count = Math.Max(Count, fdv.Count);
            }
        }

        public virtual void SetData(int channel, int index, DataInfo? element)
        {
            if (channel < 0) throw new ArgumentException("Must be positive channel value.", "channel");
            // An index equal to the channel's length passes this check. For an unknown channel
            // GetData returns an empty vector, so only index 0 passes.
            if ((index < 0) || (index > GetData(channel).Count)) throw new ArgumentException("Index out of range.", "index");

            if (element == null) throw new ArgumentNullException("element", "element.HasValue must return true");

            lock (SyncRoot)
            {
                // If the channel does not exist, nothing is written and no error is raised.
                if (ChannelData.ContainsKey(channel))
                {
                    var fdv = ChannelData[channel];
                    fdv.Set(index, element.Value);
                }
            }
        }

        /// <summary>
        /// Adds the data in data to the existing data.
        /// </summary>
        /// <param name="data"></param>
        public virtual void AddData(IForcePlateData data)
        {
            lock (SyncRoot)
            {
                // Each channel goes through AddData(int, IDataVector), which takes the same lock
                // again on this thread; Monitor allows that re-entry.
                foreach (int channel in data.Channels)
                    AddData(channel, data.GetData(channel));
                // Set only after all channels are merged, so it records the incoming data set as a
                // clone.
                MostRecentUpdate = data;
            }
        }

        IForcePlateData IForcePlateData.MostRecentUpdate
        {
            get { return MostRecentUpdate; }
            // The empty setter means assignments made through the interface are ignored; only the
            // public property stores a value.
            set { }
        }

        IForcePlateData IForcePlateData.Clone()
        {
            return this.Clone();
        }


        public virtual void ClearChannel(int channel)
        {
            lock (SyncRoot)
            {
                ChannelData.Remove(channel);
            }
        }

        public virtual void ClearChannels()
        {
            lock (SyncRoot)
            {
                ChannelData.Clear();
            }
        }

        /// <summary>
        /// Copy the contents of the SensorBuffer.
        /// </summary>
        /// <returns></returns>
        public virtual IForcePlateData Clone()
        {
            lock (SyncRoot)
            {
                ForcePlateDataBuffer clone = new ForcePlateDataBuffer();
                // Copying through AddData gives the clone its own DataVector objects, filled by
                // AddRange.
                foreach (int channel in Channels)
                    clone.AddData(channel, GetData(channel));
                // Goes through the setter, so the clone holds a further Clone() of this buffer's
                // MostRecentUpdate.
                clone.MostRecentUpdate = MostRecentUpdate;
                clone.PersonWeight = PersonWeight;
                return clone;
            }
        }
    }
}
