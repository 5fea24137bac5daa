/*
 * Generic event data that holds a list of TData frames in a readonly field set at construction.
 */
using System;
using System.Collections.Generic;

namespace TelnoRen.Collect.Interfaces
{
    public class DataReceivedEventArgs2<TData> : EventArgs
    {
        public readonly IList<TData> Data;

        public DataReceivedEventArgs2(IList<TData> data)
        {
            Data = data;
        }
    }
}
