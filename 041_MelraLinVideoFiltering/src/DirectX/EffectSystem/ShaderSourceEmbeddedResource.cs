using System;
using System.Collections.Concurrent;

namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public partial class ShaderSourceEmbeddedResource(string shaderResourceName, string shaderFunctionName) : IShaderSource
{
    /// <summary>
    /// The cache is static and keyed by resource name only, so sources with different entry points
    /// share one loaded text per process.
    /// </summary>
    private static readonly ConcurrentDictionary<string, string> _shaderResourceCache = new();

    public string ShaderFunctionName { get; } =
        shaderFunctionName ??
        throw new ArgumentNullException(nameof(shaderFunctionName));

    public string SourceName { get; } =
        shaderResourceName ??
        throw new ArgumentNullException(nameof(shaderResourceName));

    /// <summary>
    /// GetOrAdd may run the loader more than once under a race, but one text is kept. Overrides of
    /// this method bypass the cache.
    /// </summary>
    public virtual string GetShader()
    {
        // ✅ One copy per shader resource, shared across all shader instances
        return _shaderResourceCache.GetOrAdd(
            SourceName,
            GetShaderFromEmbeddedResource);
    }

    /// <summary>
    /// Reads the shader text embedded in this assembly. Resource names carry the assembly's default
    /// namespace in front of the folder path, so the resource is the one whose name ends with
    /// "." + shaderResourceName (e.g. "DirectX.Convert.YuvToBgra.hlsl").
    /// </summary>
    private static string GetShaderFromEmbeddedResource(string shaderResourceName)
    {
        var assembly = typeof(ShaderSourceEmbeddedResource).Assembly;
        var resourceName = assembly.GetManifestResourceNames()
            .FirstOrDefault(n => n == shaderResourceName || n.EndsWith("." + shaderResourceName, StringComparison.Ordinal));
        if (resourceName is null)
        {
            throw new FileNotFoundException($"Shader resource {shaderResourceName} is not embedded in {assembly.GetName().Name}", shaderResourceName);
        }

        using var stream = assembly.GetManifestResourceStream(resourceName)!;
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
