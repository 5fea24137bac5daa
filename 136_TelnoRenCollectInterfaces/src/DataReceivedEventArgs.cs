/*
 * Event data carrying an array of IDataVector frames, set once by the constructor and read-only
 * afterwards.
 */
using System;

using TelnoRen.Common;
using TelnoRen.Collect.Common;

namespace TelnoRen.Collect.Interfaces
{
    public class DataReceivedEventArgs : EventArgs
    {
        public DataReceivedEventArgs(IDataVector[] data)
        {
            Data = data;
        }

        public IDataVector[] Data { get; private set; }
    }
}
