/*
 * Channel-indexed store of force plate samples. Whole data vectors can be read or appended per
 * channel, and single elements can be set by channel and index. The store can also be merged with
 * another store, sliced by a time interval, cloned or cleared.
 */
using System.Collections.ObjectModel;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Common;

namespace TelnoRen.Model.Interfaces
{
    public interface IForcePlateData
    {
        int Count { get; }
        ReadOnlyCollection<int> Channels { get; }

        /// <summary>
        /// Holds a second instance of the same interface, which is set independently of this
        /// instance's own channels.
        /// </summary>
        IForcePlateData MostRecentUpdate { get; set; }

        double PersonWeight { get; set; }

        ForcePlateDeviceType ForcePlateType { get; }

        IForcePlateData Clone();

        IDataVector GetData(int channel);  
        IForcePlateData GetData();
        IForcePlateData GetInterval(TimeInterval interval);

        void AddData(IForcePlateData data);
        void AddData(int channel, IDataVector data);
        /// <summary>
        /// The element is a nullable DataInfo, so a single sample slot can be given no value.
        /// </summary>
        void SetData(int channel, int index, DataInfo? element);

        void ClearChannel(int channel);
        void ClearChannels();
    }
}
