// Stand-in for MediaFoundation.NET (COM interop for Media Foundation): the service lookup interface and the
// transform type the renderer's initialisation takes. There is no Media Foundation here, so no object implements
// them unless the program's own classes do.
using System;

namespace MediaFoundation
{
    /// <summary>Looks up a service (interface riid of service guidService) on an object; returns an HRESULT.</summary>
    public interface IMFGetService
    {
        int GetService(Guid guidService, Guid riid, out object ppvObject);
    }
}

namespace MediaFoundation.Transform
{
    /// <summary>A Media Foundation transform (the EVR's mixer); the callers only pass null for it.</summary>
    public interface IMFTransform
    {
    }
}
