// Stand-in for DirectShowLib (COM interop for DirectShow): registering a filter graph in the running
// object table so that a graph viewer can attach to it. There is no running object table here, so the
// entry registers nothing.
using System;

namespace DirectShowLib
{
    public class DsROTEntry : IDisposable
    {
        public DsROTEntry(IFilterGraph graph)
        {
        }

        public void Dispose()
        {
        }
    }
}
