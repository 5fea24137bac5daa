// Stand-in for DirectShowLib (COM interop for DirectShow): the filter-graph interfaces the code passes
// around and the members it calls on them. There is no DirectShow here, so no object implements them.
using System;

namespace DirectShowLib
{
    public interface IPersist
    {
        /// <summary>Reads the class id of the object; returns an HRESULT.</summary>
        int GetClassID(out Guid pClassID);
    }

    public interface IBaseFilter
    {
        int EnumPins(out IEnumPins ppEnum);

        int QueryFilterInfo(out FilterInfo pInfo);

        int QueryVendorInfo(out string pVendorInfo);
    }

    public interface IFilterGraph
    {
    }

    public interface IGraphBuilder : IFilterGraph
    {
        int AddFilter(IBaseFilter pFilter, string pName);

        int RemoveFilter(IBaseFilter pFilter);

        int EnumFilters(out IEnumFilters ppEnum);

        int ConnectDirect(IPin ppinOut, IPin ppinIn, AMMediaType pmt);

        int Disconnect(IPin ppin);

        int Connect(IPin ppinOut, IPin ppinIn);
    }

    public interface ICaptureGraphBuilder2
    {
        /// <summary>
        /// Connects an output pin of the source (of the pin category and media type, when given) to the
        /// renderer, through the compressor when given; returns an HRESULT.
        /// </summary>
        int RenderStream(Guid? pCategory, Guid? pType, object pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer);

        /// <summary>Sets the filter graph the builder works on; returns an HRESULT.</summary>
        int SetFiltergraph(IGraphBuilder pfg);

        /// <summary>Reads the filter graph the builder works on (creating one if none was set); returns an HRESULT.</summary>
        int GetFiltergraph(out IGraphBuilder ppfg);

        /// <summary>
        /// Makes the multiplexer for the file subtype (MediaSubType.Avi, MediaSubType.Asf) with a file writer for the
        /// file, adds both to the graph and hands them back; returns an HRESULT.
        /// </summary>
        int SetOutputFileName(Guid pType, string lpstrFile, out IBaseFilter ppf, out IFileSinkFilter ppSink);

        /// <summary>
        /// Looks for an interface (riid) on the filter or, by pCategory (FindDirection, a pin category or null),
        /// upstream/downstream of it; returns an HRESULT.
        /// </summary>
        int FindInterface(Guid? pCategory, Guid? pType, IBaseFilter pbf, Guid riid, out object ppint);
    }

    public interface IEnumFilters
    {
        int Next(int cFilters, IBaseFilter[] ppFilter, IntPtr pcFetched);
    }

    /// <summary>FILTER_INFO: the filter's name and the graph it is in.</summary>
    public struct FilterInfo
    {
        public string achName;
        public IFilterGraph pGraph;
    }
}
