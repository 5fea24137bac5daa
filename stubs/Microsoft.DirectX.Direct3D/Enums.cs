// Stand-in for Managed DirectX 1.1 (Microsoft.DirectX.Direct3D.dll): the enumerations the callers
// pass to the device and its resources.
using System;

namespace Microsoft.DirectX.Direct3D
{
    public enum DeviceType
    {
        Hardware = 1,
        Reference = 2,
        Software = 3
    }

    [Flags]
    public enum CreateFlags
    {
        SoftwareVertexProcessing = 32,
        HardwareVertexProcessing = 64,
        MixedVertexProcessing = 128
    }

    public enum SwapEffect
    {
        Discard = 1,
        Flip = 2,
        Copy = 3
    }

    [Flags]
    public enum PresentFlag
    {
        None = 0,
        LockableBackBuffer = 1
    }

    public enum BackBufferType
    {
        Mono = 0
    }

    [Flags]
    public enum LockFlags
    {
        None = 0,
        ReadOnly = 16,
        Discard = 8192
    }

    public enum Pool
    {
        Default = 0,
        Managed = 1,
        SystemMemory = 2
    }

    [Flags]
    public enum Usage
    {
        None = 0,
        WriteOnly = 8
    }

    public enum FillMode
    {
        Point = 1,
        WireFrame = 2,
        Solid = 3
    }

    public enum ShadeMode
    {
        Flat = 1,
        Gouraud = 2
    }

    public enum Cull
    {
        None = 1,
        Clockwise = 2,
        CounterClockwise = 3
    }

    public enum DepthFormat
    {
        Unknown = 0,
        D16 = 80
    }

    public enum TransformType
    {
        View = 2,
        Projection = 3,
        World = 256
    }

    [Flags]
    public enum ClearFlags
    {
        Target = 1,
        ZBuffer = 2,
        Stencil = 4
    }

    public enum PrimitiveType
    {
        PointList = 1,
        LineList = 2,
        LineStrip = 3,
        TriangleList = 4,
        TriangleStrip = 5,
        TriangleFan = 6
    }

    [Flags]
    public enum VertexFormats
    {
        None = 0,
        Position = 2,
        Diffuse = 64
    }
}
