using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.DirectShow
{
    /// <summary>
    /// A DirectShow graph that renders video into the renderers attached to it. The renderers
    /// lock on it while they change the graph, and watch GraphCreated and IsDisposed.
    /// </summary>
    public interface IGraphVideo : IGraph
    {
    }
}
