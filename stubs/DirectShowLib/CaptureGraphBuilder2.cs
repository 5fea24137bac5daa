// Stand-in for DirectShowLib (COM interop for DirectShow): the capture graph builder (CLSID_CaptureGraphBuilder2).
// There is no DirectShow here and no intelligent connect: RenderStream connects the source's output pin straight
// to the compressor (when given) and on to the renderer, through the pins the filters themselves offer.
using System;

namespace DirectShowLib
{
    public class CaptureGraphBuilder2 : ICaptureGraphBuilder2
    {
        private const int S_OK = 0;
        private const int E_POINTER = unchecked((int)0x80004003);
        private const int E_FAIL = unchecked((int)0x80004005);

        private IGraphBuilder _graph;

        public int SetFiltergraph(IGraphBuilder pfg)
        {
            if (pfg == null) return E_POINTER;
            _graph = pfg;
            return S_OK;
        }

        public int GetFiltergraph(out IGraphBuilder ppfg)
        {
            ppfg = _graph ??= new FilterGraph();
            return S_OK;
        }

        /// <summary>
        /// Connects the source's first output pin (of the pin category, when given) to the first input pin of
        /// the compressor, then the compressor's first output pin to the renderer's first input pin (or the
        /// source straight to the renderer). A missing pin fails with E_FAIL; a failed connection returns its
        /// HRESULT. No default renderer is inserted: a null renderer filter fails.
        /// </summary>
        public int RenderStream(Guid? pCategory, Guid? pType, object pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer)
        {
            if (pSource == null) return E_POINTER;
            if (pfRenderer == null) return E_FAIL;
            GetFiltergraph(out var graph);

            var outPin = pSource as IPin;
            if (outPin == null && pSource is IBaseFilter sourceFilter)
            {
                outPin = pCategory.HasValue
                    ? DsFindPin.ByCategory(sourceFilter, pCategory.Value, 0)
                    : DsFindPin.ByDirection(sourceFilter, PinDirection.Output, 0);
            }
            if (outPin == null) return E_FAIL;

            if (pfCompressor != null)
            {
                var hr = ConnectTo(graph, outPin, pfCompressor);
                if (hr < 0) return hr;
                outPin = DsFindPin.ByDirection(pfCompressor, PinDirection.Output, 0);
                if (outPin == null) return E_FAIL;
            }

            return ConnectTo(graph, outPin, pfRenderer);
        }

        private static int ConnectTo(IGraphBuilder graph, IPin outPin, IBaseFilter filter)
        {
            var inPin = DsFindPin.ByDirection(filter, PinDirection.Input, 0);
            if (inPin == null) return E_FAIL;
            return graph.Connect(outPin, inPin);
        }

        /// <summary>
        /// No multiplexer for a file type is here, so no output file can be made: fails with E_FAIL and hands
        /// back nothing.
        /// </summary>
        public int SetOutputFileName(Guid pType, string lpstrFile, out IBaseFilter ppf, out IFileSinkFilter ppSink)
        {
            ppf = null;
            ppSink = null;
            return E_FAIL;
        }
    

        /// <summary>
        /// Finds the interface on the filter itself (unless only upstream or downstream filters are asked for).
        /// Filters here have no connected pins, so there is nothing upstream or downstream to search.
        /// </summary>
        public int FindInterface(Guid? pCategory, Guid? pType, IBaseFilter pbf, Guid riid, out object ppint)
        {
            const int E_NOINTERFACE = unchecked((int)0x80004002);
            ppint = null;
            if (pbf == null) return E_POINTER;
            var onlyOthers = pCategory == FindDirection.UpstreamOnly || pCategory == FindDirection.DownstreamOnly;
            if (!onlyOthers)
            {
                foreach (var type in pbf.GetType().GetInterfaces())
                {
                    if (type.GUID == riid)
                    {
                        ppint = pbf;
                        return S_OK;
                    }
                }
            }
            return E_NOINTERFACE;
        }
    }
}
