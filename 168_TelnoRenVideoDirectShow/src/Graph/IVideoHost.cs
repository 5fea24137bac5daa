using System.ComponentModel;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow.Graph
{
    /// <summary>
    /// Owner of a graph that runs on its own dispatcher: the graph's COM calls are marshalled to
    /// it, and the graph reports its errors to it.
    /// </summary>
    public interface IVideoHost : ISynchronizeInvoke
    {
        void FireError(IVideoError videoError);
    }
}
