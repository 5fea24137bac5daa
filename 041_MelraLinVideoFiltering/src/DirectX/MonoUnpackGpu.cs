using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using TelnoRen.Utilities.Ref;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelraLin.Video.Filtering.DirectX;

/// <summary>
/// GPU-side unpacking for packed mono pixel formats (MonoPacked10/MonoPacked12).
/// Takes a GPU buffer containing packed data (uploaded as-is) and produces
/// an unpacked GPU texture (R16_UNorm) ready for display or processing.
/// </summary>
public sealed class MonoUnpackGpu : IDisposable
{
    private const string ShaderResourceName = "DirectX.MonoUnpack.hlsl";
    
    private readonly Device _device;
    private readonly ComputeShader _shader10Packed;
    private readonly ComputeShader _shader12Packed;

    private readonly EffectSystem.ShaderConstantBuffer<UnpackParams> _parameters;
    
    private bool _isDisposed;

    public MonoUnpackGpu(Ref<Device> device, IShaderCompiler shaderCompiler)
    {
        ArgumentNullException.ThrowIfNull(shaderCompiler);
        
        // Only the raw device is kept. The Ref is not stored or disposed here, so the caller keeps
        // the device alive for this object's lifetime.
        _device = device.Value;
        
        ShaderFlags shaderFlags = ShaderFlags.OptimizationLevel3;

        // Both entry points are compiled up front, so an unsupported variant fails at
        // construction, not on the first frame.
        _shader10Packed = CompileShader(shaderCompiler, "CS_10Packed", shaderFlags);
        _shader12Packed = CompileShader(shaderCompiler, "CS_12Packed", shaderFlags);

        UnpackParams initialParams = new()
        {
            Width = 0,
            Height = 0,
            _Unused = 0,
            RowByteStride = 0
        };
        
        _parameters = new EffectSystem.ShaderConstantBuffer<UnpackParams>(_device, initialParams);
    }

    private ComputeShader CompileShader(
        IShaderCompiler shaderCompiler,
        string entryPoint,
        ShaderFlags shaderFlags)
    {
        var shaderSource = new EffectSystem.ShaderSourceEmbeddedResource(ShaderResourceName, entryPoint);

        byte[]? bytecode = shaderCompiler.GetBytecode(shaderSource, "cs_5_0", shaderSource.GetShader(), shaderFlags);
        // A null or empty result is treated as a compile failure, so an invalid compute shader is
        // never created.
        if (bytecode == null || bytecode.Length == 0)
        {
            throw new InvalidOperationException($"Shader compilation failed: bytecode is null or empty for {ShaderResourceName}:{entryPoint}");
        }

        return new ComputeShader(_device, bytecode);
    }

    /// <summary>
    /// Unpacks a packed mono buffer to an unpacked R16_UNorm texture.
    /// </summary>
    /// <param name="context">Device context (caller must hold lock).</param>
    /// <param name="packedBuffer">GPU shader resource view of the packed buffer.</param>
    /// <param name="outputTexture">Output unordered-access view for the unpacked texture.</param>
    /// <param name="width">Display width in columns.</param>
    /// <param name="height">Display height in rows.</param>
    /// <param name="pixelFormat">Packed pixel format (MonoPacked10 or MonoPacked12).</param>
    public void UnpackMono(
        DeviceContext context,
        ShaderResourceView packedBuffer,
        UnorderedAccessView outputTexture,
        int width,
        int height,
        ImagePixelFormatEnum pixelFormat)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(packedBuffer);
        ArgumentNullException.ThrowIfNull(outputTexture);

        var shader = pixelFormat switch
        {
            ImagePixelFormatEnum.MonoPacked10 => _shader10Packed,
            ImagePixelFormatEnum.MonoPacked12 => _shader12Packed,
            _ => throw new ArgumentException($"Unsupported packed mono format: {pixelFormat}", nameof(pixelFormat))
        };
        
        // Packed row length in bytes, rounded up to whole groups. MonoPacked10 stores 4 pixels in
        // 5 bytes, so width 1922 gives 481 groups, which is 2405 bytes. MonoPacked12 stores 2
        // pixels in 3 bytes, so width 1921 gives 961 groups, which is 2883 bytes.
        var rowByteStride = pixelFormat switch
        {
            ImagePixelFormatEnum.MonoPacked10 => (uint)(((width + 3) / 4) * 5),
            ImagePixelFormatEnum.MonoPacked12 => (uint)(((width + 1) / 2) * 3),
            _ => 0u
        };
        
        UnpackParams parms = new()
        {
            Width = (uint)width,
            Height = (uint)height,
            _Unused = 0,
            RowByteStride = rowByteStride
        };

        // The constant buffer is updated before binding, so the dispatch reads this call's
        // parameters.
        context.UpdateSubresource(ref parms, _parameters.Buffer);
        
        // Set up and dispatch compute shader
        context.ComputeShader.Set(shader);
        context.ComputeShader.SetConstantBuffer(0, _parameters.Buffer);
        context.ComputeShader.SetShaderResource(0, packedBuffer);
        context.ComputeShader.SetUnorderedAccessView(0, outputTexture);

        // Dispatch with threads matching shader numthreads(8,8,1)
        int threadGroupsX = (width + 7) / 8;
        // Rounded up so partial 8x8 tiles at the edges are covered. Height 1080 gives 135 groups
        // and 1081 gives 136. The shader must bounds-check against Width and Height.
        int threadGroupsY = (height + 7) / 8;
        context.Dispatch(threadGroupsX, threadGroupsY, 1);

        // Cleanup: unbind shader and resources
        context.ComputeShader.Set(null);
        // Unbinding the UAV matters: the output texture cannot be read as a shader resource while
        // it stays bound for writing.
        context.ComputeShader.SetConstantBuffer(0, null);
        context.ComputeShader.SetShaderResource(0, null);
        context.ComputeShader.SetUnorderedAccessView(0, null);
    }

    public void Dispose()
    {
        if (_isDisposed) return;
        
        _shader10Packed.Dispose();
        _shader12Packed.Dispose();
        _parameters.Dispose();
        
        _isDisposed = true;
    }

    // ReSharper disable once InconsistentNaming
    [StructLayout(LayoutKind.Sequential)]
    private struct UnpackParams : IEquatable<UnpackParams>
    {
        public uint Width;
        public uint Height;
        public uint _Unused;    // Explicit padding

        /// <summary>
        /// Four uints make 16 bytes, which is the constant buffer size granularity. The field order
        /// must match the HLSL cbuffer layout.
        /// </summary>
        public uint RowByteStride;  // Aligns to 16 bytes: Width, Height, _Unused, RowByteStride

        /// <summary>
        /// _Unused is left out of equality and the hash because it carries no data.
        /// </summary>
        public bool Equals(UnpackParams other) =>
            Width == other.Width &&
            Height == other.Height &&
            RowByteStride == other.RowByteStride;

        public override bool Equals(object? obj) => obj is UnpackParams other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(Width, Height, RowByteStride);
    }
}
