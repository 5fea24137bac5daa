// Stand-in for DirectShowLib (COM interop for DirectShow): the filter-graph interfaces the code passes
// around. There is no DirectShow here, so no object implements them.
namespace DirectShowLib
{
    public interface IBaseFilter
    {
    }

    public interface IGraphBuilder
    {
    }

    public interface ICaptureGraphBuilder2
    {
    }
}
