using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using DirectShowLib;
using TelnoRen.Services.Logging;

namespace TelnoRen.Video.DirectShow.Misc
{
    /// <summary>
    /// Intelligent connect manager of one filter graph. While it lives it is the graph's builder
    /// callback (set as the graph's site), which the filter graph manager asks before it adds a
    /// filter of its own choosing to connect two pins. With allowIntelligentConnect false every
    /// such filter is refused, so the graph consists of the filters the code adds itself; with
    /// true every filter is let through. Dispose takes the callback off the graph again; it must
    /// run before the graph is released, since the graph holds a reference to it.
    /// </summary>
    public sealed class DSGraphICManager : IAMGraphBuilderCallback, IDisposable
    {
        private const int S_OK = 0;
        private const int E_FAIL = unchecked((int)0x80004005);

        private IObjectWithSite _graphSite;

        public DSGraphICManager(IFilterGraph2 filterGraph, bool allowIntelligentConnect)
        {
            if (filterGraph == null)
                throw new ArgumentNullException("filterGraph");
            AllowIntelligentConnect = allowIntelligentConnect;

            _graphSite = filterGraph as IObjectWithSite;
            if (_graphSite == null)
            {
                // A graph that takes no site cannot be told; it connects as it likes.
                Log.Video.Debug("DSGraphICManager: the filter graph takes no builder callback, intelligent connect is not managed");
                return;
            }
            var hr = _graphSite.SetSite(this);
            DsError.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// Whether intelligent connect may add filters of its own choosing.
        /// </summary>
        public bool AllowIntelligentConnect { get; private set; }

        public int SelectedFilter(IMoniker pMon)
        {
            if (AllowIntelligentConnect)
                return S_OK;
            Log.Video.Debug("DSGraphICManager: intelligent connect refused filter " + GetDisplayName(pMon));
            return E_FAIL;
        }

        public int CreatedFilter(IBaseFilter pFil)
        {
            return S_OK;
        }

        public void Dispose()
        {
            if (_graphSite == null)
                return;
            _graphSite.SetSite(null);
            _graphSite = null;
        }

        private static string GetDisplayName(IMoniker moniker)
        {
            if (moniker == null)
                return "(none)";
            try
            {
                string name;
                moniker.GetDisplayName(null, null, out name);
                return name;
            }
            catch (Exception)
            {
                return "(unnamed)";
            }
        }

        /// <summary>
        /// The OLE interface an object's site is set through.
        /// </summary>
        [ComImport, Guid("FC4801A3-2BA9-11CF-A229-00AA003D7352"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IObjectWithSite
        {
            [PreserveSig]
            int SetSite([MarshalAs(UnmanagedType.IUnknown)] object pUnkSite);

            [PreserveSig]
            int GetSite([In] ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppvSite);
        }
    }
}
