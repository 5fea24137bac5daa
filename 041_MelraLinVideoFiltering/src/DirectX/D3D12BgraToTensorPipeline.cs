using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D12;
using Format = SharpDX.DXGI.Format;

namespace MelraLin.Video.Filtering.DirectX;

/// <summary>
/// Records compute dispatches that copy up to a fixed number of input textures into one raw float
/// output buffer. The caller owns the command list, textures, output buffer and constant buffer.
/// This class owns only the root signature, the pipeline state and one descriptor heap.
/// </summary>
public sealed class D3D12BgraToTensorPipeline : IDisposable
{
    /// <summary>
    /// The field order and 16-byte packing must match the shader's constant buffer layout. Two
    /// Vector4 values plus eight uints come to 64 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 16)]
    public struct Parameters
    {
        public Vector4 Subtract;
        public Vector4 Divide;
        public uint InputSizeX;
        public uint InputSizeY;
        public uint BatchSize;
        public uint BatchOffset;
        public uint PhysicalWidth;
        public uint PhysicalHeight;
        public uint Padding1;      // 16-byte alignment
        public uint Padding2;
    }
    
    // https://microsoft.github.io/DirectX-Specs/d3d/ResourceBinding.html#resource-binding-bindless-feature
    // prefer, by testing:
    //    EnhancedBarriersEnabled: true
    //    SamplerFeedback: true
    //    ResourceDescriptorHeapIndexingTier: Tier3 >= Tier: 1
    //    ViewInstancing: Tier3 >= Tier1
    // Up to 1_000_000_000 on   Tier3 and  1_000_000 on   Tier2
    // Up to 128           on Tier1_1 and 128 on Tier1
    public const int MaxSupportedInputTextures = 128; // must stay in sync with NumInputsTexture in shader
    
    /// <summary>
    /// This fixes the descriptor heap size and the SRV table length in the root signature, so it
    /// also sets where the UAV descriptor sits.
    /// </summary>
    private readonly int _maxInputTextures; // Number of non-root SRVs reserved in descriptor heap
    private readonly SharpDX.Direct3D12.Device _device;
    private readonly RootSignature _rootSignature;
    private readonly PipelineState _pipelineState;
    private readonly DescriptorHeap _cbvSrvUavHeap;
    private readonly int _descriptorSize;
    
    // Root signature parameter indices
    private const int RootParamCbv = 0;      // CBV for LinearPixelMatrix
    private const int RootParamSrvTable = 1; // Descriptor table for the input SRVs
    private const int RootParamUavTable = 2; // Descriptor table for UAV u0

    private bool _isDisposed;

    /// <summary>
    /// The root signature is built before the pipeline state because the pipeline state description
    /// references it. maxInputTextures must lie in [1, MaxSupportedInputTextures]. Anything else
    /// throws before any device object is created.
    /// </summary>
    public D3D12BgraToTensorPipeline(SharpDX.Direct3D12.Device device, byte[] shaderBytecode, int maxInputTextures)
    {
        if (maxInputTextures < 1 || maxInputTextures > MaxSupportedInputTextures)
            throw new ArgumentOutOfRangeException(nameof(maxInputTextures), maxInputTextures,
                $"Input texture count must be in [1, {MaxSupportedInputTextures}].");
        _device = device;
        _maxInputTextures = maxInputTextures;
        // The increment depends on the device, so every handle offset below is measured in this
        // unit, never in a fixed byte count.
        _descriptorSize = device.GetDescriptorHandleIncrementSize(DescriptorHeapType.ConstantBufferViewShaderResourceViewUnorderedAccessView);
        
        _rootSignature = CreateRootSignature();
        _pipelineState = CreateComputePipelineState(shaderBytecode);
        
        
        // 1 for CBV + up to (_maxInputTextures) SRVs + 1 UAV in one heap.
        var heapDesc = new DescriptorHeapDescription
        {
            Type = DescriptorHeapType.ConstantBufferViewShaderResourceViewUnorderedAccessView,
            DescriptorCount = 1 + _maxInputTextures + 1,
            Flags = DescriptorHeapFlags.ShaderVisible
        };
        
        // Heap layout: slot 0 is unused by the root CBV, slots 1..max hold SRVs, and slot max+1
        // holds the UAV. With max = 4 there are 6 descriptors and the UAV is at slot 5.
        _cbvSrvUavHeap = device.CreateDescriptorHeap(heapDesc);
    }

    private RootSignature CreateRootSignature()
    {
        // Root CBV for LinearPixelMatrix.
        var cbvParam = new RootParameter(
            ShaderVisibility.All,
            new RootDescriptor(0, 0), // b0, space0
            RootParameterType.ConstantBufferView);

        // SRV descriptor range starting at t0 (within a descriptor table).
        var srvRange = new DescriptorRange(
            DescriptorRangeType.ShaderResourceView,
            _maxInputTextures, // (Max supported) input textures
            0,  // t0
            0,  // space0
            0); // offset 0

        // The table always declares _maxInputTextures SRVs. When fewer textures are passed, the
        // trailing slots keep whatever descriptors were written earlier, or none.
        var srvTableParam = new RootParameter(
            ShaderVisibility.All,
            new[] { srvRange });

        // UAV descriptor range u0 (within a descriptor table).
        var uavRange = new DescriptorRange(
            DescriptorRangeType.UnorderedAccessView,
            1, // 1 output buffer
            0,  // u0
            0,  // space0
            0); // offset 0

        var uavTableParam = new RootParameter(
            ShaderVisibility.All,
            new[] { uavRange });

        // Static point sampler with clamp addressing
        var sampler = new StaticSamplerDescription(
            ShaderVisibility.All,
            0, // s0
            0) // space0
        {
            Filter = Filter.MinMagMipPoint,
            AddressU = TextureAddressMode.Clamp,
            AddressV = TextureAddressMode.Clamp,
            AddressW = TextureAddressMode.Clamp
        };
        
        var rootSignatureDesc = new RootSignatureDescription(
            RootSignatureFlags.None,
            new[] { cbvParam, srvTableParam, uavTableParam },
            new[] { sampler });

        var rootSignature = _device.CreateRootSignature(rootSignatureDesc.Serialize());
        
        return rootSignature;
    }

    private PipelineState CreateComputePipelineState(byte[] shaderBytecode)
    {
        var psoDesc = new ComputePipelineStateDescription
        {
            RootSignaturePointer = _rootSignature,
            ComputeShader = shaderBytecode // ← directly accepts byte[]
        };

        // No Cached PSO Deserialize
        var pipelineState = _device.CreateComputePipelineState(psoDesc);

        return pipelineState;
    }

    /// <summary>
    /// Descriptors are rewritten in the single shared heap on every call. A second recording must
    /// not happen while a previously submitted dispatch still reads those descriptors on the GPU.
    /// An empty inputTextures array is accepted and writes no SRVs.
    /// </summary>
    public void RecordDispatch(
        GraphicsCommandList commandList,
        Resource[] inputTextures,
        Resource outputBuffer,
        Resource constantBuffer,
        int dispatchX, int dispatchY, int dispatchZ)
    {
        // Only the upper bound is checked here. An array larger than the table would write SRVs
        // into the UAV slot and beyond the heap.
        if (inputTextures.Length > _maxInputTextures)
            throw new ArgumentException($"Too many input textures. Maximum is {_maxInputTextures}.");

        // Set pipeline state
        commandList.SetComputeRootSignature(_rootSignature);
        commandList.PipelineState = _pipelineState;

        // Set descriptor heaps
        commandList.SetDescriptorHeaps(1, new[] { _cbvSrvUavHeap });

        // Skip descriptor at index 0 (reserved for CBV root descriptor).
        var srvHandle = _cbvSrvUavHeap.CPUDescriptorHandleForHeapStart;
        // The offset must match the GPU-side table start used below, so the CPU and GPU views
        // address the same slots.
        srvHandle.Ptr += _descriptorSize;

        // Create SRVs for each input texture (legacy shader uses NumInputsTexture*)
        for (int i = 0; i < inputTextures.Length; i++)
        {
            var srvDesc = new ShaderResourceViewDescription
            {
                Format = inputTextures[i].Description.Format,
                Dimension = ShaderResourceViewDimension.Texture2D,
                Shader4ComponentMapping = D3DXUtilities.DefaultComponentMapping(),
                Texture2D = new ShaderResourceViewDescription.Texture2DResource
                {
                    MipLevels = 1,
                    MostDetailedMip = 0
                }
            };
            
            // Create SRV directly in descriptor heap
            _device.CreateShaderResourceView(inputTextures[i], srvDesc, srvHandle);
            
            // Each SRV occupies one descriptor slot in order, so texture i lands at heap index 1 +
            // i, matching register t(i).
            srvHandle.Ptr += _descriptorSize;
        }

        // Create UAV for output buffer (shader u0 → descriptor table parameter 2)
        // space0 in REGISTER_SPACE = 0, so this is u0.
        var uavHandle = _cbvSrvUavHeap.CPUDescriptorHandleForHeapStart;
        // The UAV position is fixed by the maximum count, not by the number of textures actually
        // passed, so the root signature table stays valid.
        uavHandle.Ptr += _descriptorSize * (1 + _maxInputTextures); // Skip CBV + unbound SRV slots
        var uavDesc = new UnorderedAccessViewDescription
        {
            Format = Format.R32_Typeless,
            Dimension = UnorderedAccessViewDimension.Buffer,
            Buffer = new UnorderedAccessViewDescription.BufferResource
            {
                FirstElement = 0,
                ElementCount = (int)(outputBuffer.Description.Width / 4), // float = 4 bytes
                Flags = BufferUnorderedAccessViewFlags.Raw
            }
        };
        _device.CreateUnorderedAccessView(
            outputBuffer,
            null,
            uavDesc,
            uavHandle);

        // Bind root CBV for LinearPixelMatrix (parameter 0)
        commandList.SetComputeRootConstantBufferView(
            RootParamCbv,
            constantBuffer.GPUVirtualAddress);
        
        // Bind input SRV table (parameter 1)
        var gpuSrvHandle = _cbvSrvUavHeap.GPUDescriptorHandleForHeapStart;
        gpuSrvHandle.Ptr += _descriptorSize; // First input SRV at index 1
        commandList.SetComputeRootDescriptorTable(RootParamSrvTable, gpuSrvHandle);

        // Bind output UAV table (parameter 2, u0)
        var gpuUavHandle = _cbvSrvUavHeap.GPUDescriptorHandleForHeapStart;
        // This must use the same offset as the CPU-side UAV handle above, otherwise the table
        // points at a different slot.
        gpuUavHandle.Ptr += _descriptorSize * (1 + _maxInputTextures); // Skip CBV + unbound SRV slots
        commandList.SetComputeRootDescriptorTable(RootParamUavTable, gpuUavHandle);
        
        // Dispatch
        commandList.Dispatch(dispatchX, dispatchY, dispatchZ);
    }

    /// <summary>
    /// Repeated calls do nothing. The flag is set even if a Dispose throws, so the remaining
    /// objects are not disposed twice on retry.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;
        
        try
        {
            _cbvSrvUavHeap.Dispose();
            _pipelineState.Dispose();
            _rootSignature.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
