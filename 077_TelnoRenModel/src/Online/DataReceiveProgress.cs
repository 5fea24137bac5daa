/*
 * Merges several named receive-progress reports into one by summing each counter over the entries
 * whose value is non-null. Keys are ignored. The totals are fixed at construction, so later
 * progress needs a new instance.
 */
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Model.Online
{
    public sealed class DataReceiveProgress : MelraLin.Networking.IDataReceiveProgress
    {
        public DataReceiveProgress(IReadOnlyDictionary<string, MelraLin.Networking.IDataReceiveProgress> readOnlyDictionary)
        {
            // An empty dictionary, or one holding only null values, gives zero for all three
            // totals.
            BytesReceived = readOnlyDictionary.Where(v => v.Value != null).Sum(p => p.Value.BytesReceived);
            TotalBytesReceived = readOnlyDictionary.Where(v => v.Value != null).Sum(p => p.Value.TotalBytesReceived);
            TotalBytesExpectedToReceive = readOnlyDictionary.Where(v => v.Value != null).Sum(p => p.Value.TotalBytesExpectedToReceive);
        }

        public long BytesReceived { get; }
        public long TotalBytesReceived { get; }
        public long TotalBytesExpectedToReceive { get; }
    }
}
