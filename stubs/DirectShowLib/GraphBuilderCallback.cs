// Stand-in for DirectShowLib (COM interop for DirectShow): the callback the filter graph manager asks while intelligent
// connect picks and creates filters. There is no DirectShow here, so no graph calls it.
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public interface IAMGraphBuilderCallback
    {
        /// <summary>Asked before a filter is created for the moniker; a failure code makes the graph skip it.</summary>
        int SelectedFilter(IMoniker pMon);

        /// <summary>Told about a filter just created, before it is added; a failure code makes the graph skip it.</summary>
        int CreatedFilter(IBaseFilter pFil);
    }
}
