using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Common;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Common
{
    /// <summary>
    /// Represents a force plate data vector container.
    /// </summary>
    public class ForcePlateData : IForcePlateData
    {
        #region constructors

        /// <summary>
        /// Default consturctor.
        /// </summary>
        public ForcePlateData()
        {
            // Channel numbers are the keys, so each channel holds one vector and later data for it
            // is appended rather than stored alongside.
            ChannelData = new Dictionary<int, TelnoRen.Common.DataVector>();
        }

        #endregion

        #region public methods

        #region private properties

        private int id { get; set; }

        /// <summary>
        /// Gets the channel data dictionary.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private IDictionary<int, TelnoRen.Common.DataVector> ChannelData { get; set; }

        /// <summary>
        /// Gets a lock object for thread safe operation of this instance.
        /// </summary>
        private object SyncRoot
        {
            // The instance itself is the lock, so outside code that locks on this object shares
            // the same lock as every member here.
            get { return this; }
        }

        #endregion

        /// <summary>
        /// Gets the most recent data update.
        /// </summary>
        private IForcePlateData _mostRecentUpdate;
        public IForcePlateData MostRecentUpdate
        {
            get
            {
                return _mostRecentUpdate;
            }
            set
            {
                // The update is cloned on the way in, so later changes to the caller's object do
                // not reach this copy.
                _mostRecentUpdate = (value == null) ? null : value.Clone();
            }
        }

        /// <summary>
        /// Gets or sets the person's weight.
        /// </summary>
        public double PersonWeight { get; set; }

        /// <summary>
        /// Count is the length of the longest channel seen by AddData and is never lowered, not
        /// even by ClearChannel or ClearChannels.
        /// </summary>
        public int Count { get; protected set; }

        /// <summary>
        /// Gets or sets the force plate device type that the data is from.
        /// </summary>
        public ForcePlateDeviceType ForcePlateType { get; set; }

        IForcePlateData IForcePlateData.MostRecentUpdate
        {
            get { return MostRecentUpdate; }
            set { MostRecentUpdate = value; }
        }

        /// <summary>
        /// Builds a new container holding each channel cut to the interval, together with the id
        /// and the person weight.
        /// </summary>
        public IForcePlateData GetInterval(TelnoRen.Common.TimeInterval interval)
        {
            ForcePlateData restrictedData;
            
            lock (SyncRoot)
            {
                // Throws when there are no channels or Count is zero, so an empty container gives
                // an exception and not an empty result.
                if (Channels.Count == 0 || Count == 0)
                {
                    // This throws a plain Exception rather than an argument exception, so callers
                    // have to catch Exception itself.
                    throw new Exception("Can't find interval, because there are no channels and no data.");
                }

                restrictedData = new ForcePlateData();
                
                foreach (var channel in Channels)
                {
                    var data = GetData(channel);
                    var intervalForChannel = data.GetInterval(interval);
                    // The cut vector goes through AddData, so the new container's Count is worked
                    // out again from the lengths of the cut channels.
                    restrictedData.AddData(channel, intervalForChannel);
                }

                // MostRecentUpdate and ForcePlateType are not carried over into the interval copy.
                restrictedData.id = id;
                restrictedData.PersonWeight = PersonWeight;
            }

            return restrictedData;
        }

        /// <summary>
        /// Gets the channels that this data object contains data for.
        /// </summary>
        public ReadOnlyCollection<Int32> Channels
        {
            get
            {
                List<int> keys;

                lock (SyncRoot)
                {
                    // A snapshot of the keys is taken under the lock, so callers can iterate the
                    // result while channels are added or removed.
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
        /// Gets the data for all channels.
        /// </summary>
        /// <returns>The <see cref="IForcePlateData" /> containing the force plate data.</returns>
        public IForcePlateData GetData()
        {
            return this;
        }

        /// <summary>
        /// Gets the data for a specific channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns>
        /// An indexed <see cref="DataVector" /> containing the data for the specified
        ///               channel.
        /// </returns>
        public virtual TelnoRen.Common.IDataVector GetData(Int32 channel)
        {
            lock (SyncRoot)
            {
                if (ChannelData.ContainsKey(channel))
                {
                    return ChannelData[channel];
                }

                // An unknown channel returns a fresh empty vector that is not stored, so anything
                // written to it is lost.
                return new TelnoRen.Common.DataVector();
            }
        }

        /// <summary>
        /// Adds the specified data vector to the specified channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="data">The data.</param>
        public void AddData(Int32 channel, TelnoRen.Common.IDataVector data)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (channel < 0)
            {
                throw new ArgumentException("Channel must be non-negative", "channel");
            }

            lock (SyncRoot)
            {
                TelnoRen.Common.DataVector vector = null;

                if (ChannelData.ContainsKey(channel))
                {
                    vector = ChannelData[channel];
                }

                if (vector == null)
                {
                    vector = new TelnoRen.Common.DataVector();
                    ChannelData[channel] = vector;
                }

                // Appends to any data the channel already holds; it never replaces that data.
                vector.AddRange(data);

                ChannelData[channel] = vector;
                // Example: channels of length 10 and 25 give a Count of 25.
                Count = Math.Max(Count, vector.Count);
            }
        }

/// <summary>
/// Set the value of the data at the specified location.
/// </summary>
/// <param name="channel">The channel.</param>
/// <param name="index">The index.</param>
/// <param name="element">The data.</param>
        public void SetData(Int32 channel, Int32 index, TelnoRen.Common.DataInfo? element)
        {
            if (channel < 0) throw new ArgumentException("Must be positive channel value.", "channel");
            // The range check allows index equal to Count; an unknown channel has Count 0, so only
            // index 0 gets through.
            if (index < 0 || index > GetData(channel).Count) throw new ArgumentException("Index out of range.", "index");
            if (element.HasValue == false) throw new ArgumentNullException("element", "element.HasValue must return true");

            lock (SyncRoot)
            {
                // A channel that does not exist is ignored without an error, and the value is not
                // stored.
                if (ChannelData.ContainsKey(channel))
                {
                    ChannelData[channel].Set(index, element.Value);
                }
            }
        }
    

        /// <summary>
        /// Adds the data from one IForcePlateData instance into this one.
        /// </summary>
        /// <param name="data">The data.</param>
        public void AddData(IForcePlateData data)
        {
            lock (SyncRoot)
            {
                // The source is read while only this instance is locked, so the source's own lock
                // is not held during the copy.
                foreach (int channel in data.Channels)
                {
                    AddData(channel, data.GetData(channel));
                }

                // This also clones the whole of the incoming data once more, through the
                // MostRecentUpdate setter.
                MostRecentUpdate = data;
            }
        }

        /// <summary>
        /// Clones this instance returning a deep copy.
        /// </summary>
        /// <returns>A new instance of this instance with exactly the same data.</returns>
        IForcePlateData IForcePlateData.Clone()
        {
            return Clone();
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
            }
        }
        #endregion

        #region private methods

        /// <summary>
        ///   Clones this instance returning a deep copy.
        /// </summary>
        /// <returns> A new instance of this instance with exactly the same data. </returns>
        private IForcePlateData Clone()
        {
            ForcePlateData clone;

            lock (SyncRoot)
            {
                clone = new ForcePlateData();

                foreach (int channel in Channels)
                {
                    // Every channel vector is passed through AddData, so the clone gets its own
                    // vectors, and ForcePlateType is not copied.
                    clone.AddData(channel, GetData(channel));
                }

                // MostRecentUpdate is cloned again by its setter, so the two instances share no
                // update object.
                clone.MostRecentUpdate = MostRecentUpdate;
                clone.PersonWeight = PersonWeight;
            }

            return clone;
        }
        #endregion
    }
}
