using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Common;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Persistence.FileStorage.ForcePlate
{
    [Serializable]
    public class ForcePlateDataRingBuffer : IForcePlateData
    {
        #region Construction

        /// <summary>
        /// Holds one RingDataVector per channel, each created with the same Capacity. Every read
        /// and write of ChannelData and Count runs under the lock on SyncRoot.
        /// </summary>
        public ForcePlateDataRingBuffer(int capacity)
        {
            ChannelData = new Dictionary<Int32, RingDataVector>();
            Capacity = Convert.ToInt32(capacity);
        }

        #endregion
        #region Data

        private IDictionary<Int32, RingDataVector> ChannelData { get; set; }
        /// <summary>
        /// Get the shared synchronization root.
        /// </summary>
        /// <value>The shared synchronization root.</value>
        private Object SyncRoot
        {
            get
            {
                // Locking on the instance itself means any outside code that locks this object
                // shares the same lock. Monitor locks are reentrant, so methods that hold the lock
                // can still call Channels and GetData(channel).
                return this;
            }
        }
        /// <summary>
        /// Gets the capacity.
        /// </summary>
        /// <value>The capacity.</value>
        private Int32 Capacity
        {
            get;
            set;
        }
        private IForcePlateData _mostRecentUpdate;

        #endregion
        #region Implementation of IForcePlateData

        public IStudent Owner
        {
            get;
            set;
        }


        public virtual ForcePlateDeviceType ForcePlateType
        {
            get;
            set;
        }

        public IForcePlateData MostRecentUpdate
        {
            get { return _mostRecentUpdate; }
            set
            {
                if (value != null)
                {
                    // Stores a clone, so later changes to the passed object do not show up here.
                    _mostRecentUpdate = value.Clone();
                }
                else
                {
                    _mostRecentUpdate = null;
                }
            }
        }

        public double PersonWeight { get; set; }
        /// <summary>
        /// The explicit interface member forwards to the private Clone, which returns another ring
        /// buffer with the same Capacity.
        /// </summary>
        IForcePlateData IForcePlateData.Clone()
        {
            return Clone();
        }     

        /// <summary>
        /// Gets the channels that hold data.
        /// </summary>
        /// <value>The channels.</value>
        public System.Collections.ObjectModel.ReadOnlyCollection<Int32> Channels
        {
            get
            {

                List<int> channels;

                lock (SyncRoot)
                {
                    // Copies the keys while holding the lock, so callers can enumerate the result
                    // while other threads add or remove channels.
                    channels = new List<int>();
                    foreach (var channel in ChannelData.Keys) 
                    {
                        channels.Add(channel);
                    }

                    System.Collections.ObjectModel.ReadOnlyCollection<Int32> readOnlyChannels = new System.Collections.ObjectModel.ReadOnlyCollection<Int32>(channels);

                    return readOnlyChannels;
                }                
            }
        }


        /// <summary>
        /// Gets the count of samples for each channel. May change if each channel has a different sampling rate.
        /// </summary>
        /// <value>The count.</value>

        public Int32 Count
        {
            // The largest sample count over all channels, capped at Capacity. For example, with
            // Capacity 100, Count 40 and a vector reporting 120, Count becomes min(max(40, 120),
            // 100) = 100.
            get;
            protected set;
        }

        /// <summary>
        /// Get the data vector for the given channel.
        /// </summary>
        /// <param name="channel">The plate number.</param>
        /// <returns>Null if the channel is not available.</returns>
        public IDataVector GetData(Int32 channel)
        {
            lock (SyncRoot)
            {
                if (ChannelData.ContainsKey(channel))
                {
                    RingDataVector vector = ChannelData[channel];
                    return vector.GetVector();
                }
                else
                    return null;                
            }            
        }

        /// <summary>
        /// Return a copy of the data of all channels.
        /// </summary>
        /// <returns>A forceplatedata holding the data of all channels.</returns>
        public IForcePlateData GetData()
        {
            lock (SyncRoot)
            {
                // Only channel data, MostRecentUpdate and PersonWeight carry over into the plain
                // ForcePlateData. Owner and ForcePlateType are not copied.
                ForcePlateData cloned = new ForcePlateData();

                foreach (int channel in Channels)
                {
                    IDataVector data = GetData(channel);
                    cloned.AddData(channel, data);
                }
                cloned.MostRecentUpdate = MostRecentUpdate;
                cloned.PersonWeight = PersonWeight;
                return cloned;
            }            
        }

        /// <summary>
        /// Return a clone of the data for a given time interval.
        /// </summary>
        /// <param name="interval">The interval whose data to return.</param>
        /// <returns>A forceplatedata with only the data within interval.</returns>
        public IForcePlateData GetInterval(TimeInterval interval)
        {
            lock (SyncRoot)
            {
                // Throws a plain Exception instead of returning an empty result when there are no
                // channels or no samples.
                if (Channels.Count == 0 || Count == 0)
                {
                    throw new Exception("Can't find interval, because there are no channels and no data.");
                }
                ForcePlateData data = new ForcePlateData();


                foreach (Int32 channel in Channels)
                {
                    // Never null here, because the channel came from Channels while the same lock
                    // was held.
                    IDataVector ringVector = GetData(channel);
                    IDataVector vector = ringVector.GetInterval(interval);

                    data.AddData(channel, vector);
                }
                // MostRecentUpdate is not carried into the interval copy.
                data.PersonWeight = PersonWeight;
                return data;
            }            
        }


        /// <summary>
        /// Add the data vector to the given channel.
        /// </summary>
        /// <param name="channel">The plate number.</param>
        /// <param name="data">The data.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if data is null.</exception>
        /// <exception cref="System.ArgumentException">Thrown if channel is negative.</exception>
        public void AddData(Int32 channel, IDataVector data)
        {
            // Arguments are checked before taking the lock, so invalid calls never block.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (channel < 0)
            {
                throw new ArgumentException("Channel must be non-negative", "channel");
            }

            lock (SyncRoot)
            {
                RingDataVector vector;
                vector = null;
                if (ChannelData.ContainsKey(channel))
                {
                    vector = ChannelData[channel];
                }

                // The first data for a channel creates its vector with this buffer's Capacity.
                if (vector == null)
                {
                    vector = new RingDataVector(Capacity);
                    ChannelData[channel] = vector;
                }

                vector.AddRange(data);
                ChannelData[channel] = vector;
                // Count only grows here, and it never exceeds Capacity.
                Count = Math.Min(Math.Max(Count, vector.Count), Capacity);
            }            
        }
        /// <summary>
        /// Add all the data of one force plate to this one.
        /// </summary>
        /// <param name="data">The data.</param>
        public void AddData(IForcePlateData data)
        {
            // The lock is held across the whole loop, so all channels from the source arrive as
            // one step for other users of this instance. data must not be null.
            lock (SyncRoot)
            {
                foreach (Int32 channel in data.Channels)
                {
                    AddData(channel, data.GetData(channel));
                }
            }            
        }
        /// <summary>
        /// Replaces an existing vector element. A null element is rejected.
        /// </summary>
        /// <param name="channel">The plate number.</param>
        /// <param name="index">The index.</param>
        /// <param name="element">The new sample.</param>
        public void SetData(Int32 channel, Int32 index, DataInfo? element)
        {
            if (channel < 0)
            {
                throw new ArgumentException("Must be positive channel value.", "channel");
            }
            if (index < 0 || index > GetData(channel).Count)
            {
                throw new ArgumentException("Index out of range.", "index");
            }
            // The nullable element must hold a value. This check and the ones above run before the
            // lock is taken.
            if (!element.HasValue)
            {
                throw new ArgumentNullException("element", "element.HasValue must return true");
            }
            lock (SyncRoot)
            {
                ChannelData[channel].Set(index, element.Value);
            }            
        }
        /// <summary>
        /// Removes all sample data for a given channel.
        /// </summary>
        /// <param name="channel">The plate number.</param>
        public void ClearChannel(Int32 channel)
        {
            lock (SyncRoot)
            {
                // Removing an unknown channel does nothing. Count is then rebuilt from the
                // remaining channels and becomes 0 if none remain.
                ChannelData.Remove(channel);                
                Count = 0;
                foreach (RingDataVector vector in ChannelData.Values)
                {
                    Count = Math.Min(Math.Max(Count, vector.Count), Capacity);
                }
            }            
        }
        /// <summary>
        /// Removes all sample data for all channels.
        /// </summary>
        public void ClearChannels()
        {
            lock (SyncRoot)
            {
                ChannelData.Clear();                
                Count = 0;
            }            
        }

        #endregion
        #region Support

        /// <summary>
        /// Return a clone of this data.
        /// </summary>
        /// <returns>A clone.</returns>
        private IForcePlateData Clone()
        {

            lock (SyncRoot)
            {
                // Data is added again through AddData, so the clone gets its own vectors of the
                // same Capacity. The MostRecentUpdate setter clones that value once more.
                ForcePlateDataRingBuffer cloned = new ForcePlateDataRingBuffer(Capacity);

                foreach (int channel in Channels)
                {
                    cloned.AddData(channel, GetData(channel));
                }
                cloned.MostRecentUpdate = MostRecentUpdate;
                cloned.PersonWeight = PersonWeight;
                return cloned;
            }            
        }
        #endregion       
    }
}
