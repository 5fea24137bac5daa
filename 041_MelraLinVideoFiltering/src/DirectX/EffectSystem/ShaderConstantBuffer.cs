/*
 * Wraps a GPU constant buffer sized to T and uploads the value only when it differs from the last
 * uploaded one; setting Value changes nothing on the GPU until UpdateResource runs.
 */
using SharpDX.Direct3D11;
using System;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public sealed class ShaderConstantBuffer<T> : IShaderBuffer where T : struct, IEquatable<T>
{
    /// <summary>
    /// Last value sent to the GPU, compared with _value so that redundant uploads are skipped.
    /// </summary>
    private T _currentValue;
    private T _value;
    private bool _isDisposed;

    public ShaderConstantBuffer(
        Device device,
        T value = default,
        ResourceUsage resourceUsage = ResourceUsage.Default,
        CpuAccessFlags cpuAccessFlags = CpuAccessFlags.None,
        ResourceOptionFlags resourceOptionFlags = ResourceOptionFlags.None,
        int structureByteStride = 0
    )
    {
        _value = value;

        Buffer = new Buffer(
            device,
            SharpDX.Utilities.SizeOf<T>(),
            resourceUsage,
            BindFlags.ConstantBuffer,
            cpuAccessFlags,
            resourceOptionFlags,
            structureByteStride);
    }

    public T Value
    {
        get => _value;
        set => _value = value;
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            Buffer?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public Buffer Buffer { get; }

    public void UpdateResource(DeviceContext deviceContext)
    {
        if (!_currentValue.Equals(_value))
        {
            // Locking on the context serializes this upload with other code that locks the same
            // DeviceContext; _currentValue changes only after UpdateSubresource returns, so an
            // upload that throws is retried on the next call.
            lock (deviceContext)
            {
                deviceContext.UpdateSubresource(
                    ref _value,
                    Buffer);
            }
            _currentValue = _value;
        }
    }
}
