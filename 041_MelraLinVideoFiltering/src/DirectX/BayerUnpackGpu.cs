/*
 * Turns packed raw sensor data into an output texture on a Direct3D 11 device using compute
 * shaders. The constructor compiles four entry points from one embedded HLSL resource and creates
 * a 16-byte constant buffer. UnpackBayer then picks a shader from the pixel format, writes the
 * image size into that buffer, binds the packed data to SRV slot 0 and the output to UAV slot 0,
 * dispatches enough groups to cover the image, and unbinds everything again. Every call runs on
 * the context passed in, and a Direct3D 11 device context is not thread-safe, so callers must
 * serialize its use.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using SharpDX;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering.DirectX;

/// <summary>
/// Owns the four compiled shaders and the constant buffer, and releases them in Dispose; the device
/// itself is not disposed here.
/// </summary>
public sealed class BayerUnpackGpu : IDisposable
{
    private const string ShaderResourceName = "DirectX.BayerUnpack.hlsl";
    
    private readonly Device _device;
    
    // Compute shaders for different pixel formats
    private readonly ComputeShader _shader10Packed;   // PackedRGGB10Bayer, PackedBGGR10Bayer, PackedGRBG10Bayer, PackedGBRG10Bayer
    private readonly ComputeShader _shader12Packed;   // PackedRGGB12Bayer, PackedBGGR12Bayer, PackedGRBG12Bayer, PackedGBRG12Bayer
    private readonly ComputeShader _shader10p;        // PackedRGGB10pBayer, PackedBGGR10pBayer, PackedGRBG10pBayer, PackedGBRG10pBayer
    private readonly ComputeShader _shader12p;        // PackedRGGB12pBayer, PackedBGGR12pBayer, PackedGRBG12pBayer, PackedGBRG12pBayer
    
    // Parameter constant buffer
    private readonly ShaderConstantBuffer<UnpackParams> _parameters;
    
    private bool _isDisposed;    
    
    /// <summary>
    /// Only device.Value is kept; the Ref wrapper is not stored. A null compiler throws before any
    /// GPU object is created.
    /// </summary>
    public BayerUnpackGpu(Ref<Device> device, IShaderCompiler shaderCompiler)
    {
        ArgumentNullException.ThrowIfNull(shaderCompiler);
        
        _device = device.Value;        

        // Compile compute shaders
        const SharpDX.D3DCompiler.ShaderFlags shaderFlags = SharpDX.D3DCompiler.ShaderFlags.OptimizationLevel3;

        _shader10Packed = CompileShader(shaderCompiler, $"CS_10Packed", shaderFlags);
        _shader12Packed = CompileShader(shaderCompiler, $"CS_12Packed", shaderFlags);
        _shader10p = CompileShader(shaderCompiler, $"CS_10p", shaderFlags);
        _shader12p = CompileShader(shaderCompiler, $"CS_12p", shaderFlags);
        
        // Initialize parameter constant buffer
        var initialParams = new UnpackParams();

        // Default usage with no CPU access is what lets UpdateSubresource rewrite this buffer on
        // every UnpackBayer call, since that call cannot target dynamic or immutable resources.
        _parameters = new ShaderConstantBuffer<UnpackParams>(
            _device, initialParams,
            ResourceUsage.Default, CpuAccessFlags.None, ResourceOptionFlags.None);
    }
    
    /// <summary>
    /// Every entry point comes from the same embedded resource and is compiled for shader model
    /// cs_5_0. A null or empty bytecode result throws and names the resource and entry point, so a
    /// bad shader fails at construction rather than at dispatch.
    /// </summary>
    private ComputeShader CompileShader(
        IShaderCompiler shaderCompiler,
        string entryPoint,
        SharpDX.D3DCompiler.ShaderFlags shaderFlags)
    {
        var shaderResource = new ShaderSourceEmbeddedResource(ShaderResourceName, entryPoint);
        var bytecode = shaderCompiler.GetBytecode(shaderResource, "cs_5_0", shaderResource.GetShader(), shaderFlags);

        if (bytecode == null || bytecode.Length == 0)
        {
            throw new InvalidOperationException($"Shader compilation failed: bytecode is null or empty for {ShaderResourceName}:{entryPoint}");
        }

        return new ComputeShader(_device, bytecode);
    }

    public void UnpackBayer(
        DeviceContext context,
        ShaderResourceView packedBuffer,
        UnorderedAccessView outputTexture,
        int width,
        int height,
        ImagePixelFormatEnum pixelFormat
    )
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(packedBuffer);
        ArgumentNullException.ThrowIfNull(outputTexture);
        // Each of the four shaders handles four formats that differ only in their colour-filter
        // order. Any format outside these sixteen throws ArgumentException before any GPU state is
        // touched.
        var shader = pixelFormat switch
        {
            ImagePixelFormatEnum.PackedRGGB10Bayer or
                ImagePixelFormatEnum.PackedBGGR10Bayer or
                ImagePixelFormatEnum.PackedGRBG10Bayer or
                ImagePixelFormatEnum.PackedGBRG10Bayer => _shader10Packed,

            ImagePixelFormatEnum.PackedRGGB12Bayer or
                ImagePixelFormatEnum.PackedBGGR12Bayer or
                ImagePixelFormatEnum.PackedGRBG12Bayer or
                ImagePixelFormatEnum.PackedGBRG12Bayer => _shader12Packed,

            ImagePixelFormatEnum.PackedRGGB10pBayer or
                ImagePixelFormatEnum.PackedBGGR10pBayer or
                ImagePixelFormatEnum.PackedGRBG10pBayer or
                ImagePixelFormatEnum.PackedGBRG10pBayer => _shader10p,

            ImagePixelFormatEnum.PackedRGGB12pBayer or
                ImagePixelFormatEnum.PackedBGGR12pBayer or
                ImagePixelFormatEnum.PackedGRBG12pBayer or
                ImagePixelFormatEnum.PackedGBRG12pBayer => _shader12p,

            _ => throw new ArgumentException($"Unsupported packed format: {pixelFormat}", nameof(pixelFormat))
        };

        uint rowByteStride = 0;
        // For packed formats, RowByteStride parameter is no longer used (using SRV linear indexing)

        // Update parameters
        var parameters = new UnpackParams
        {
            Width = (uint)width,
            Height = (uint)height,
            _Unused = 0,
            RowByteStride = rowByteStride
        };
        
        // The parameters are written through the context, so they are queued in order with the
        // dispatch below.
        context.UpdateSubresource(ref parameters, _parameters.Buffer);

        // Set shader and resources
        context.ComputeShader.Set(shader);
        context.ComputeShader.SetConstantBuffer(0, _parameters.Buffer);
        context.ComputeShader.SetShaderResource(0, packedBuffer);
        context.ComputeShader.SetUnorderedAccessView(0, outputTexture);
        
        // Dispatch compute shader (8x8 thread groups)
        int threadGroupsX = (width + 7) / 8;
        // Rounds up so partial 8x8 tiles at the edges still get a group: for 1920x1081 this gives
        // 240 groups across and (1081 + 7) / 8 = 136 down.
        int threadGroupsY = (height + 7) / 8;
        context.Dispatch(threadGroupsX, threadGroupsY, 1);

        // Unbind        
        context.ComputeShader.Set(null);
        context.ComputeShader.SetConstantBuffer(0, null);
        context.ComputeShader.SetShaderResource(0, null);
        // Clearing the UAV slot frees outputTexture so it can later be bound as an input
        // elsewhere, which Direct3D 11 does not allow while it is still bound for writing.
        context.ComputeShader.SetUnorderedAccessView(0, null);
    }   
    
    public void Dispose()
    {
        // A second call returns at once, so no shader or buffer is released twice.
        if (_isDisposed) return;
        
        // Dispose all compute shaders
        _shader10Packed.Dispose();
        _shader12Packed.Dispose();
        _shader10p.Dispose();
        _shader12p.Dispose();
        _parameters.Dispose();
        _isDisposed = true;
    }

    /// <summary>
    /// Four 32-bit fields make 16 bytes, a multiple of 16 as Direct3D 11 constant buffers require.
    /// The field order must match the shader's constant buffer layout, and _Unused keeps
    /// RowByteStride at offset 12.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct UnpackParams : IEquatable<UnpackParams>
    {
        public uint Width;
        public uint Height;
        public uint _Unused;
        public uint RowByteStride;

        /// <summary>
        /// _Unused is left out of both equality and the hash, so two values that differ only in
        /// that field compare equal.
        /// </summary>
        public bool Equals(UnpackParams other)
        {
            return Width == other.Width &&
                   Height == other.Height &&
                   RowByteStride == other.RowByteStride;
        }

        public override bool Equals(object? obj) => obj is UnpackParams other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Width, Height, RowByteStride);
    }
}
