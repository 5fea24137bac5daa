using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Common;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Common
{
    /// <summary>
    /// Represents a force plate data vector container where new and old data values are put and get
    /// with constant time while keeping a specified length.
    /// </summary>
    public sealed class ForcePlateDataRingBuffer : IForcePlateData
    {
        private IDictionary<int, TelnoRen.Common.RingDataVector> ChannelData { get; set; }

        private IForcePlateData _mostRecentUpdate;

        /// <summary>
        /// Initializes a new instance of the <see cref="ForcePlateDataRingBuffer"/> class.
        /// </summary>
        /// <param name="capacity">The capacity.</param>
        public ForcePlateDataRingBuffer(Int32 capacity)
        {
            ChannelData = new Dictionary<int, TelnoRen.Common.RingDataVector>();
            // Capacity is the largest number of values each channel's ring vector keeps, and it
            // also caps Count.
            Capacity = Convert.ToInt32(capacity);
        }

        /// <summary>
        /// Gets a thread safe token used to guard member data in this instance.
        /// </summary>
        private object SyncRoot
        {
            // The buffer itself is the lock, so outside code that locks on it shares the same lock
            // as every member here.
            get { return this; }
        }

        /// <summary>
        /// Gets or sets the capacity.
        /// </summary>
        /// <value>The capacity.</value>
        private Int32 Capacity { get; set; }

        /// <summary>
        /// Nothing shown in this class sets ForcePlateType, so it keeps its default value.
        /// </summary>
        public ForcePlateDeviceType ForcePlateType { get; private set; }

        /// <summary>
        /// Gets the most recent data updated.
        /// </summary>
        /// <value>The most recent update.</value>
        public IForcePlateData MostRecentUpdate {
            get
            {
                return _mostRecentUpdate;
            }
            set {
                if (value != null)
                {
                    // The update is cloned on the way in, so later changes to the caller's object
                    // do not reach this copy.
                    _mostRecentUpdate = value.Clone();
                } else {
                    _mostRecentUpdate = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the person's weight.
        /// </summary>
        /// <value>The person weight.</value>
        public double PersonWeight { get; set; }

        /// <summary>
        /// Clones this instance returning a deep copy.
        /// </summary>
        /// <returns>A new instance of this instance with exactly the same data.</returns>
        IForcePlateData IForcePlateData.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Gets the channels that this data object contains data for.
        /// </summary>
        /// <returns>An indexed <see cref="ReadOnlyCollection{T}"/> containing the channels for which data exists.</returns>
        public ReadOnlyCollection<Int32> Channels
        {
            get
            {
                List<int> keys;

                lock (SyncRoot)
                {
                    keys = new List<int>();

                    foreach (int key in ChannelData.Keys)
                    {
                        keys.Add(key);
                    }

                }

                return new ReadOnlyCollection<int>(keys);
            }
        }

        /// <summary>
        /// Gets a count of data in each channel.
        /// </summary>
        /// <remarks>This assume all channels have the same amount of data in them.</remarks>
        public Int32 Count { get; protected set; }

        /// <summary>
        /// Gets the data for a specific channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns>An indexed <see cref="DataVector" /> containing the data for the specified
        /// channel.</returns>
        public TelnoRen.Common.IDataVector GetData(Int32 channel)
        {
            lock (SyncRoot)
            {
                if (ChannelData.ContainsKey(channel) == true)
                {
                    TelnoRen.Common.RingDataVector data = ChannelData[channel];
                    return data.GetVector();
                }
                // Unlike ForcePlateData, an unknown channel returns null here, and callers that
                // use the result directly will throw.
                return null;
            }
        }


        /// <summary>
        /// Gets the data for all channels.
        /// </summary>
        /// <returns>
        /// The <see cref="IForcePlateData"/> containing the force plate data.
        /// </returns>
        public IForcePlateData GetData()
        {
            // Gives a plain ForcePlateData snapshot of the current ring contents, with the update
            // and weight copied but not ForcePlateType.
            ForcePlateData data;
            
            lock (SyncRoot)
            {
                data = new ForcePlateData();
                
                foreach (Int32 channel in Channels)
                {
                    TelnoRen.Common.IDataVector dataForChannel = GetData(channel);
                    data.AddData(channel, dataForChannel);
                }

                data.MostRecentUpdate = MostRecentUpdate;
                data.PersonWeight = PersonWeight;

            }

            return data;
        }

        /// <summary>
        /// Gets the interval.
        /// </summary>
        /// <param name="interval">The interval.</param>
        public IForcePlateData GetInterval(TelnoRen.Common.TimeInterval interval)
        {
            ForcePlateData restrictedData;
            
            lock (SyncRoot)
            {
                // Throws when there are no channels or Count is zero, so an empty buffer gives an
                // exception and not an empty result.
                if (Channels.Count == 0 || Count == 0)
                {
                    throw new Exception("Can't find interval, because there are no channels and no data.");
                }

                restrictedData = new ForcePlateData();
                
                foreach (var channel in Channels)
                {
                    var data = GetData(channel);
                    var intervalForChannel = data.GetInterval(interval);
                    restrictedData.AddData(channel, intervalForChannel);
                }

                // MostRecentUpdate and ForcePlateType are not carried over into the interval copy.
                restrictedData.PersonWeight = PersonWeight;
            }

            return restrictedData;
        }

        /// <summary>
        /// Adds the specified data vector to the specified channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="data">The data.</param>
        /// <exception cref="ArgumentException">When channel is less than zero.</exception>
        /// <exception cref="ArgumentNullException">When data is null.</exception>
        public void AddData(Int32 channel, TelnoRen.Common.IDataVector data)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (channel < 0) throw new ArgumentException("Channel must be non-negative", "channel");

            lock (SyncRoot)
            {
                TelnoRen.Common.RingDataVector vector = null;

                if (ChannelData.ContainsKey(channel))
                {
                    vector = ChannelData[channel];
                }

                if (vector == null)
                {
                    vector = new TelnoRen.Common.RingDataVector(Capacity);
                    ChannelData[channel] = vector;
                }

                vector.AddRange(data);

                ChannelData[channel] = vector;
                // Count never goes above Capacity; for example, with a capacity of 100, adding 150
                // values leaves a Count of 100.
                Count = Math.Min(Math.Max(Count, vector.Count), Capacity);
            }
        }

        /// <summary>
        /// Adds the data from one IForcePlateData instance into this one.
        /// </summary>
        /// <param name="data">The data.</param>
        public void AddData(IForcePlateData data)
        {
            // Unlike ForcePlateData.AddData, this overload does not change MostRecentUpdate.
            lock(SyncRoot)
            {
                foreach (Int32 channel in data.Channels)
                {
                    AddData(channel, data.GetData(channel));
                }
            }
        }

        /// <summary>
        /// Sets the data at the specified location.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="index">The index.</param>
        /// <param name="element">The data.</param>
        /// <exception cref="ArgumentException">When channel is less than zero.</exception>
        /// <exception cref="ArgumentException">When index is less than zero.</exception>
        /// <exception cref="ArgumentNullException">When element is null.</exception>
        public void SetData(Int32 channel, Int32 index, TelnoRen.Common.DataInfo? element)
        {
            if (channel < 0) throw new ArgumentException("Must be positive channel value.", "channel");
            // An unknown channel makes GetData return null, so this check throws a
            // NullReferenceException for that channel.
            if (index < 0 || index > GetData(channel).Count) throw new ArgumentException("Index out of range.", "index");
            if (element.HasValue == false) throw new ArgumentNullException("element", "element.HasValue must return true");

            lock (SyncRoot)
            {
                // The range check runs before the lock is taken, so the channel can be removed in
                // between and the indexer then throws.
                ChannelData[channel].Set(index, element.Value);
            }
        }

        /// <summary>
        /// Clears the specified channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        public void ClearChannel(Int32 channel)
        {
            lock (SyncRoot)
            {
                ChannelData.Remove(channel);
                Count = 0;
                foreach (TelnoRen.Common.RingDataVector vector in ChannelData.Values)
                {
                    Count = Math.Min(Math.Max(Count, vector.Count), Capacity);
                }
            }
        }

        /// <summary>
        /// Clears all channels.
        /// </summary>
        public void ClearChannels()
        {
            lock (SyncRoot)
            {
                ChannelData.Clear();
                Count = 0;
            }
        }

        /// <summary>
        /// Clones this instance returning a deep copy.
        /// </summary>
        /// <returns>
        /// A new instance of this instance with exactly the same data.
        /// </returns>
        private IForcePlateData Clone()
        {
            ForcePlateDataRingBuffer clone;

            lock (SyncRoot)
            {
                // The clone gets the same capacity, so channel contents carry over as they are
                // without being cut again.
                clone = new ForcePlateDataRingBuffer(Capacity);

                foreach (Int32 channel in Channels)
                {
                    clone.AddData(channel, GetData(channel));
                }

                // MostRecentUpdate is cloned again by its setter, so the two instances share no
                // update object.
                clone.MostRecentUpdate = MostRecentUpdate;
                clone.PersonWeight = PersonWeight;
            }

            return clone;
        }
    }
}
