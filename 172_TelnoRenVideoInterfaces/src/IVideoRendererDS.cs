/*
 * Defines a renderer built from DirectShowLib graph objects. It is created with a graph builder,
 * added to a graph and connected to a filter's output by pin number. Disconnect, Remove and
 * Destroy are its matching counterparts. VideoFilter exposes the underlying filter, and
 * GetRenderingStats returns its statistics.
 */
using System;
using DirectShowLib;

namespace TelnoRen.Video.Interfaces
{
    public interface IVideoRendererDS
        : IVideoRenderer
    {
        void Create(IGraphBuilder graphBuilder);
        void Destroy();

        void Add(IGraphBuilder graphBuilder);
        void Connect(ICaptureGraphBuilder2 captureGraphBuilder2, IBaseFilter filter, Int32 pinNumber);
        void Disconnect();
        void Remove(IGraphBuilder graphBuilder);

        void Reset();

        IBaseFilter VideoFilter { get; }

        VideoEndpointStatistics GetRenderingStats();
    }
}
