using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using DirectShowLib;

namespace TelnoRen.Video.DirectShow.Misc
{
    public static partial class DSUtilities
    {
        /// <summary>
        /// The class ids of the registered filters that have an output pin on the given medium (the
        /// filters that can feed a pin on that medium, such as a capture card's crossbar), in the
        /// order the filter mapper lists them. Filters whose registration has no readable class id
        /// are skipped.
        /// </summary>
        private static List<Guid> GetFiltersForMedium(RegPinMedium medium, IFilterMapper2 filterMapper)
        {
            var result = new List<Guid>();
            IEnumMoniker enumMoniker;
            int hr = filterMapper.EnumMatchingFilters(out enumMoniker, 0, true, Merit.None,
                false, 0, null, null, null,
                false, true, 0, null, medium, null);
            DsError.ThrowExceptionForHR(hr);
            if (enumMoniker == null)
                return result;
            try
            {
                var monikers = new IMoniker[1];
                while (enumMoniker.Next(1, monikers, IntPtr.Zero) == 0)
                {
                    var moniker = monikers[0];
                    try
                    {
                        var bagId = typeof(IPropertyBag).GUID;
                        object bagObject;
                        moniker.BindToStorage(null, null, ref bagId, out bagObject);
                        var bag = bagObject as IPropertyBag;
                        object clsid;
                        Guid guid;
                        if (bag != null && bag.Read("CLSID", out clsid, null) == 0 && clsid != null && Guid.TryParse(clsid.ToString(), out guid))
                            result.Add(guid);
                        ComUtils.ReleaseComObject(ref bagObject);
                    }
                    finally
                    {
                        ComUtils.ReleaseComObject(ref moniker);
                    }
                }
            }
            finally
            {
                ComUtils.ReleaseComObject(ref enumMoniker);
            }
            return result;
        }
    }
}
