// Stand-in for DirectShowLib (COM interop for DirectShow): the filter graph manager (CLSID_FilterGraph) and
// the IMediaControl interface it runs a graph through. There is no DirectShow here: the graph only keeps the
// filters added to it, connects pins by asking the output pin, and records its run state; no filter streams.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public interface IMediaControl
    {
        /// <summary>Runs the graph; returns an HRESULT.</summary>
        int Run();

        /// <summary>Pauses the graph; returns an HRESULT.</summary>
        int Pause();

        /// <summary>Stops the graph; returns an HRESULT.</summary>
        int Stop();

        /// <summary>Reads the graph's state, waiting up to msTimeout for a transition; returns an HRESULT.</summary>
        int GetState(int msTimeout, out FilterState pfs);
    }

    public class FilterGraph : IGraphBuilder, IMediaControl
    {
        private const int S_OK = 0;
        private const int S_FALSE = 1;
        private const int E_POINTER = unchecked((int)0x80004003);
        private const int E_FAIL = unchecked((int)0x80004005);

        private readonly List<IBaseFilter> _filters = new List<IBaseFilter>();
        private FilterState _state = FilterState.Stopped;

        public int AddFilter(IBaseFilter pFilter, string pName)
        {
            if (pFilter == null) return E_POINTER;
            lock (_filters)
            {
                if (!_filters.Contains(pFilter)) _filters.Add(pFilter);
            }
            return S_OK;
        }

        public int RemoveFilter(IBaseFilter pFilter)
        {
            if (pFilter == null) return E_POINTER;
            lock (_filters)
            {
                return _filters.Remove(pFilter) ? S_OK : E_FAIL;
            }
        }

        /// <summary>Enumerates the filters in the graph as they are now.</summary>
        public int EnumFilters(out IEnumFilters ppEnum)
        {
            lock (_filters)
            {
                ppEnum = new FilterEnumerator(_filters.ToArray());
            }
            return S_OK;
        }

        public int ConnectDirect(IPin ppinOut, IPin ppinIn, AMMediaType pmt)
        {
            if (ppinOut == null || ppinIn == null) return E_POINTER;
            return ppinOut.Connect(ppinIn, pmt);
        }

        public int Disconnect(IPin ppin)
        {
            if (ppin == null) return E_POINTER;
            return ppin.Disconnect();
        }

        /// <summary>No intermediate filters can be inserted here, so this is a direct connection.</summary>
        public int Connect(IPin ppinOut, IPin ppinIn)
        {
            return ConnectDirect(ppinOut, ppinIn, null);
        }

        public int Run()
        {
            _state = FilterState.Running;
            return S_OK;
        }

        public int Pause()
        {
            _state = FilterState.Paused;
            return S_OK;
        }

        public int Stop()
        {
            _state = FilterState.Stopped;
            return S_OK;
        }

        public int GetState(int msTimeout, out FilterState pfs)
        {
            pfs = _state;
            return S_OK;
        }

        private sealed class FilterEnumerator : IEnumFilters
        {
            private readonly IBaseFilter[] _filters;
            private int _next;

            public FilterEnumerator(IBaseFilter[] filters)
            {
                _filters = filters;
            }

            public int Next(int cFilters, IBaseFilter[] ppFilter, IntPtr pcFetched)
            {
                var fetched = 0;
                while (fetched < cFilters && _next < _filters.Length)
                {
                    ppFilter[fetched++] = _filters[_next++];
                }
                if (pcFetched != IntPtr.Zero) Marshal.WriteInt32(pcFetched, fetched);
                return fetched == cFilters ? S_OK : S_FALSE;
            }
        }
    }
}
