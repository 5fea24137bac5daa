using SharpDX;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;
using static MelraLin.Video.Filtering.DirectX.Texture2DHelper;

namespace MelraLin.Video.Filtering.DirectX;

/// <summary>
/// <para>A list of stackable swap chains for multiple effects.
/// Usage of swap chains allows for effects to operate on a texture that they basically own.</para>
/// <para>Note: Basic <see cref="EffectsSwapChain"/> and effects not supporting <see cref="EffectSystem.IEffect.OutputFormat"/> will share normal textures.</para>
/// <para>Why so elaborate, in cases like this we rather use DirectX 12 shared heap resources (which saves us updating the swapchains and additional instructions).
/// However, currently this project is still optimized for DX11 compatible drivers that do not support DX12.</para>
/// </summary>
public sealed partial class SwapChainList : IDisposable
{
    internal static int MaxTexturesPerSwapChain { get; set; } = 2;

    private readonly List<SwapChain> _swapChains = new();
    private readonly Ref<Device> _device;
    private readonly Ref<DeviceWithPools>? _deviceWithPools;
    private readonly bool _useD3D12Textures;
    private bool _isDisposed;

    /// <summary>
    /// Initializes a new instance of the <see cref="SwapChainList"/> class.
    /// </summary>
    /// <param name="device">The device.</param>
    public SwapChainList(Ref<Device> device)
    {
        _device = device;
        _useD3D12Textures = false;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SwapChainList"/> class with an explicit DeviceWithPools reference.
    /// This gives full control over D3D12 texture management, independent of which device is being used.
    /// </summary>
    /// <param name="deviceWithPools">The D3D11 device with DirectX 12 pools for zero-copy texture sharing.</param>
    /// <param name="useD3D12Textures">Whether to use D3D12 shared textures for zero-copy (default: true if supported).</param>
    /// <remarks>
    /// This constructor is useful when you want explicit control over D3D12 texture management,
    /// such as when sharing textures between multiple render paths or when using OpenGL interop.
    /// </remarks>
    public SwapChainList(Ref<DeviceWithPools> deviceWithPools, bool useD3D12Textures = true)
    {
        _device = deviceWithPools.ShareDevice();
        _deviceWithPools = deviceWithPools;
        _useD3D12Textures = useD3D12Textures && deviceWithPools.Value.SupportsZeroCopy;
    }

    /// <summary>
    /// Gets whether this SwapChainList is using D3D12 shared textures for zero-copy rendering.
    /// </summary>
    public bool UsesD3D12Textures => _useD3D12Textures;

    /// <summary>
    /// Groups consecutive effects whose output descriptions are equal into one swap chain, then
    /// pairs each effect with its chain. Chains are reused by position across calls, so a chain is
    /// only recreated when its description or size no longer fits.
    /// </summary>
    public List<VideoEffectsRendererGpu.EffectEntryWithSwapChain> Update(
        List<VideoEffectsRendererGpu.EffectEntry>
            effectChain)
    {
        // An empty chain returns a fresh empty list and leaves existing swap chains untouched.
        if (effectChain.Count == 0)
        {
            return new();
        }

        var result = new List<VideoEffectsRendererGpu.EffectEntryWithSwapChain>(effectChain.Count);

        Texture2DDescription? lastTexDesc = null;
        var swapChainCounter = 0;
        var effectsPerSwapChainCounter = 0;

        foreach (var effect in effectChain)
        {
            // A new group starts only when the description changes, so equal descriptions that are
            // not adjacent get separate chains.
            if (lastTexDesc != null && !Texture2DDescriptionEquals(lastTexDesc.Value, effect.OutputTexDesc))
            {
                AddOrUpdateSwapChain(swapChainCounter++, lastTexDesc.Value, effectsPerSwapChainCounter);
                effectsPerSwapChainCounter = 0;
            }

            effectsPerSwapChainCounter++;
            lastTexDesc = effect.OutputTexDesc;
        }

        if (lastTexDesc == null)
        {
            return result;
        }

        // The last group is never closed inside the loop, so it is flushed here.
        AddOrUpdateSwapChain(swapChainCounter++, lastTexDesc.Value, effectsPerSwapChainCounter);


        // Walks the chains in the same order they were built. Each description change moves to the
        // next chain. This relies on the first pass having created exactly one chain per run of
        // equal descriptions.
        var swapChainConfigIndex = 0;

        foreach (var effect in effectChain)
        {
            // Chains beyond those built in this call may remain from earlier calls. They are never
            // reached, because the index advances only once per run.
            if (!Texture2DDescriptionEquals(_swapChains[swapChainConfigIndex].Description, effect.OutputTexDesc))
            {
                // We point to the next swapChainConfig
                swapChainConfigIndex++;
            }

            result.Add(new(effect, _swapChains[swapChainConfigIndex]));
        }

        return result;
    }

    /// <summary>
    /// Example: three effects in one group with MaxTexturesPerSwapChain at 2 give 2 textures,
    /// because effects in a group ping-pong between at most that many.
    /// </summary>
    private void AddOrUpdateSwapChain(int i, Texture2DDescription texDesc, int effectsPerSwapChainCounter)
    {
        // An existing chain with more textures than needed is kept, so a chain never shrinks here.
        var textureCount = Math.Min(effectsPerSwapChainCounter, MaxTexturesPerSwapChain);

        if (_swapChains.Count <= i)
        {
            _swapChains.Add(CreateSwapChain(texDesc, textureCount));
            return;
        }

        // We check if the swapChain is the same and has the right texture count (we need to recreate otherwise)
        if (Texture2DDescriptionEquals(_swapChains[i].Description, texDesc)
            && _swapChains[i].Count >= textureCount)
        {
            return;
        }

        // The old chain is disposed before the replacement is created, so if creation fails the
        // slot holds a disposed chain.
        _swapChains[i].Dispose();
        try
        {
            _swapChains[i] = CreateSwapChain(texDesc, textureCount);
        }
        catch
        {
            // On failure this slot and every later chain are disposed and removed. The list is
            // left as a valid prefix, and the next Update rebuilds from index i.
            for (var j = i + 1; j < _swapChains.Count; j++)
            {
                _swapChains[j].Dispose();
            }

            _swapChains.RemoveRange(i, _swapChains.Count - i);

            throw;
        }
    }

    private SwapChain CreateSwapChain(Texture2DDescription texDesc, int textureCount)
    {
        // Falls back to a D3D11 texture chain when D3D12 is disabled, unsupported, or CreateD3D12
        // returns null.
        if (_useD3D12Textures && _deviceWithPools is { } deviceWithPools)
        {
            // Use D3D12-backed textures for zero-copy
            var d3d12SwapChain = SwapChain.CreateD3D12(deviceWithPools.Share(), texDesc, textureCount);
            if (d3d12SwapChain != null)
            {
                return d3d12SwapChain;
            }
        }

        // Fall back to regular D3D11 textures
        return new SwapChain(_device.Share(), texDesc, textureCount);
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        foreach (var swapChain in _swapChains)
        {
            swapChain.Dispose();
        }

        _swapChains.Clear();
        _device.Dispose();
        _deviceWithPools?.Dispose();
        _isDisposed = true;
    }
}
