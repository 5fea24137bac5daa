// Stand-in for SharpDX.Direct3D12 (Direct3D 12 binding over d3d12.dll): the description structures and enumerations callers fill in.
using System;
using SharpDX.DXGI;

namespace SharpDX.Direct3D12
{
    public struct CommandQueueDescription
    {
        public CommandQueueDescription(CommandListType type, CommandQueueFlags flags = CommandQueueFlags.None)
        {
            Type = type;
            Priority = 0;
            Flags = flags;
            NodeMask = 0;
        }

        public CommandListType Type;
        public int Priority;
        public CommandQueueFlags Flags;
        public int NodeMask;
    }

    /// <summary>
    /// Only the Buffer factory exists here; SharpDX's ResourceDescription also has factories for
    /// 1D, 2D and 3D textures.
    /// </summary>
    public struct ResourceDescription
    {
        public ResourceDimension Dimension;
        public long Alignment;
        public long Width;
        public int Height;
        public short DepthOrArraySize;
        public short MipLevels;
        public Format Format;
        public SampleDescription SampleDescription;
        public TextureLayout Layout;
        public ResourceFlags Flags;

        public static ResourceDescription Buffer(long width, ResourceFlags flags = ResourceFlags.None, long alignment = 0) => new ResourceDescription
        {
            Dimension = ResourceDimension.Buffer,
            Alignment = alignment,
            Width = width,
            Height = 1,
            DepthOrArraySize = 1,
            MipLevels = 1,
            Format = Format.Unknown,
            SampleDescription = new SampleDescription(1, 0),
            Layout = TextureLayout.RowMajor,
            Flags = flags,
        };
    }

    public struct ResourceAllocationInformation
    {
        public long SizeInBytes;
        public long Alignment;
    }

    public struct HeapProperties
    {
        public HeapProperties(HeapType type, int creationNodeMask = 1, int visibleNodeMask = 1)
        {
            Type = type;
            CPUPageProperty = CpuPageProperty.Unknown;
            MemoryPoolPreference = MemoryPool.Unknown;
            CreationNodeMask = creationNodeMask;
            VisibleNodeMask = visibleNodeMask;
        }

        public HeapType Type;
        public CpuPageProperty CPUPageProperty;
        public MemoryPool MemoryPoolPreference;
        public int CreationNodeMask;
        public int VisibleNodeMask;
    }

    public struct HeapDescription
    {
        public long SizeInBytes;
        public HeapProperties Properties;
        public long Alignment;
        public HeapFlags Flags;
    }

    /// <summary>
    /// Holds only a Format here; SharpDX's ClearValue also carries the clear color and the
    /// depth-stencil value.
    /// </summary>
    public struct ClearValue
    {
        public Format Format;
    }

    public struct CpuDescriptorHandle
    {
        public PointerSize Ptr;
    }

    public struct GpuDescriptorHandle
    {
        public long Ptr;
    }

    public struct DescriptorHeapDescription
    {
        public DescriptorHeapType Type;
        public int DescriptorCount;
        public DescriptorHeapFlags Flags;
        public int NodeMask;
    }

    /// <summary>
    /// Has no fields here, so every barrier is an empty value; SharpDX's struct carries the barrier
    /// type, flags and the transition, aliasing or unordered-access data.
    /// </summary>
    public struct ResourceBarrier
    {
    }

    public struct RootDescriptor
    {
        public RootDescriptor(int shaderRegister, int registerSpace)
        {
            ShaderRegister = shaderRegister;
            RegisterSpace = registerSpace;
        }

        public int ShaderRegister;
        public int RegisterSpace;
    }

    public struct DescriptorRange
    {
        public DescriptorRange(DescriptorRangeType rangeType, int descriptorCount, int baseShaderRegister, int registerSpace = 0, int offsetInDescriptorsFromTableStart = -1)
        {
            RangeType = rangeType;
            DescriptorCount = descriptorCount;
            BaseShaderRegister = baseShaderRegister;
            RegisterSpace = registerSpace;
            OffsetInDescriptorsFromTableStart = offsetInDescriptorsFromTableStart;
        }

        public DescriptorRangeType RangeType;
        public int DescriptorCount;
        public int BaseShaderRegister;
        public int RegisterSpace;
        public int OffsetInDescriptorsFromTableStart;
    }

    public class RootParameter
    {
        public RootParameter(ShaderVisibility visibility, RootDescriptor rootDescriptor, RootParameterType type)
        {
            ShaderVisibility = visibility;
            Descriptor = rootDescriptor;
            ParameterType = type;
        }

        public RootParameter(ShaderVisibility visibility, params DescriptorRange[] descriptorRanges)
        {
            ShaderVisibility = visibility;
            DescriptorTable = descriptorRanges;
            ParameterType = RootParameterType.DescriptorTable;
        }

        public ShaderVisibility ShaderVisibility { get; }
        public RootParameterType ParameterType { get; }
        public RootDescriptor Descriptor { get; }
        public DescriptorRange[] DescriptorTable { get; }
    }

    public struct StaticSamplerDescription
    {
        public StaticSamplerDescription(ShaderVisibility shaderVisibility, int shaderRegister, int registerSpace) : this()
        {
            ShaderVisibility = shaderVisibility;
            ShaderRegister = shaderRegister;
            RegisterSpace = registerSpace;
        }

        public Filter Filter;
        public TextureAddressMode AddressU;
        public TextureAddressMode AddressV;
        public TextureAddressMode AddressW;
        public int ShaderRegister;
        public int RegisterSpace;
        public ShaderVisibility ShaderVisibility;
    }

    public class RootSignatureDescription
    {
        public RootSignatureDescription(RootSignatureFlags flags, RootParameter[] parameters = null, StaticSamplerDescription[] samplers = null)
        {
            Flags = flags;
            Parameters = parameters;
            StaticSamplers = samplers;
        }

        public RootSignatureFlags Flags { get; }
        public RootParameter[] Parameters { get; }
        public StaticSamplerDescription[] StaticSamplers { get; }

        /// <summary>Serializes through the Direct3D 12 runtime (D3D12SerializeRootSignature), which is not present here.</summary>
        public SharpDX.Direct3D.Blob Serialize() => throw Device.NoDevice();
    }

    public struct ComputePipelineStateDescription
    {
        public RootSignature RootSignaturePointer;
        public ShaderBytecode ComputeShader;
        public int NodeMask;
    }

    public class ShaderBytecode
    {
        public ShaderBytecode(byte[] buffer)
        {
            Buffer = buffer;
        }

        public byte[] Buffer { get; }

        public static implicit operator ShaderBytecode(byte[] buffer) => new ShaderBytecode(buffer);
    }

    /// <summary>
    /// Only the Texture2D view data exist here; SharpDX's description also holds the data for the
    /// other view dimensions.
    /// </summary>
    public struct ShaderResourceViewDescription
    {
        public Format Format;
        public ShaderResourceViewDimension Dimension;
        public int Shader4ComponentMapping;
        public Texture2DResource Texture2D;

        public struct Texture2DResource
        {
            public int MostDetailedMip;
            public int MipLevels;
            public int PlaneSlice;
            public float ResourceMinLODClamp;
        }
    }

    /// <summary>
    /// Only the Buffer view data exist here; SharpDX's description also holds the data for the
    /// texture view dimensions.
    /// </summary>
    public struct UnorderedAccessViewDescription
    {
        public Format Format;
        public UnorderedAccessViewDimension Dimension;
        public BufferResource Buffer;

        public struct BufferResource
        {
            public long FirstElement;
            public int ElementCount;
            public int StructureByteStride;
            public long CounterOffsetInBytes;
            public BufferUnorderedAccessViewFlags Flags;
        }
    }

    public enum CommandListType { Direct = 0, Bundle = 1, Compute = 2, Copy = 3 }
    [Flags] public enum CommandQueueFlags { None = 0, DisableGpuTimeout = 1 }
    [Flags] public enum FenceFlags { None = 0, Shared = 1, SharedCrossAdapter = 2 }
    public enum ResourceDimension { Unknown = 0, Buffer = 1, Texture1D = 2, Texture2D = 3, Texture3D = 4 }
    public enum TextureLayout { Unknown = 0, RowMajor = 1, UndefinedSwizzle64KB = 2, StandardSwizzle64KB = 3 }
    [Flags] public enum ResourceFlags { None = 0, AllowRenderTarget = 1, AllowDepthStencil = 2, AllowUnorderedAccess = 4, DenyShaderResource = 8, AllowCrossAdapter = 16, AllowSimultaneousAccess = 32 }
    [Flags] public enum HeapFlags { None = 0, Shared = 1, DenyBuffers = 4, AllowDisplay = 8, SharedCrossAdapter = 32, DenyRtDsTextures = 64, DenyNonRtDsTextures = 128 }
    public enum HeapType { Default = 1, Upload = 2, Readback = 3, Custom = 4 }
    public enum CpuPageProperty { Unknown = 0, NotAvailable = 1, WriteCombine = 2, WriteBack = 3 }
    public enum MemoryPool { Unknown = 0, L0 = 1, L1 = 2 }
    [Flags] public enum ResourceStates { Common = 0, VertexAndConstantBuffer = 1, IndexBuffer = 2, RenderTarget = 4, UnorderedAccess = 8, DepthWrite = 16, DepthRead = 32, NonPixelShaderResource = 64, PixelShaderResource = 128, StreamOut = 256, IndirectArgument = 512, CopyDestination = 1024, CopySource = 2048, ResolveDestination = 4096, ResolveSource = 8192, GenericRead = 2755, Present = 0, Predication = 512 }
    public enum DescriptorHeapType { ConstantBufferViewShaderResourceViewUnorderedAccessView = 0, Sampler = 1, RenderTargetView = 2, DepthStencilView = 3 }
    [Flags] public enum DescriptorHeapFlags { None = 0, ShaderVisible = 1 }
    public enum DescriptorRangeType { ShaderResourceView = 0, UnorderedAccessView = 1, ConstantBufferView = 2, Sampler = 3 }
    public enum ShaderVisibility { All = 0, Vertex = 1, Hull = 2, Domain = 3, Geometry = 4, Pixel = 5 }
    public enum RootParameterType { DescriptorTable = 0, Constants32Bit = 1, ConstantBufferView = 2, ShaderResourceView = 3, UnorderedAccessView = 4 }
    [Flags] public enum RootSignatureFlags { None = 0, AllowInputAssemblerInputLayout = 1 }
    /// <summary>
    /// Has only two filters; Direct3D 12's filter enumeration has many more.
    /// </summary>
    public enum Filter { MinMagMipPoint = 0, MinMagMipLinear = 21 }
    public enum TextureAddressMode { Wrap = 1, Mirror = 2, Clamp = 3, Border = 4, MirrorOnce = 5 }
    public enum ShaderResourceViewDimension { Unknown = 0, Buffer = 1, Texture1D = 2, Texture1DArray = 3, Texture2D = 4, Texture2DArray = 5 }
    public enum UnorderedAccessViewDimension { Unknown = 0, Buffer = 1, Texture1D = 2, Texture1DArray = 3, Texture2D = 4, Texture2DArray = 5, Texture3D = 8 }
    [Flags] public enum BufferUnorderedAccessViewFlags { None = 0, Raw = 1 }
}
