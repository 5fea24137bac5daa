/*
 * Hands out one shared caching shader compiler per storage directory, kept in a process-wide map
 * so every caller naming the same folder reuses the same in-memory and on-disk cache.
 */
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using TelnoRen.Installation.Info;
using TelnoRen.Utilities;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public static class ShaderCompiler
{
    private static readonly ConcurrentDictionary<string, IShaderCompiler> ShaderCompilers = new(StringComparer.OrdinalIgnoreCase);

    public static IShaderCompiler Get(IApplicationPaths appPaths)
    {
        ArgumentNullException.ThrowIfNull(appPaths, nameof(appPaths));
        ArgumentNullException.ThrowIfNull(appPaths.TempDir, "appPaths.TempDir");

        return Get(appPaths.TempDir);
    }

    public static IShaderCompiler Get(DirectoryInfo directory)
    {
        ArgumentNullException.ThrowIfNull(directory, nameof(directory));

        // Normalize only for key stability; still create the instance from the directory you were given.
        string key = directory.FullName;

        // The key is the directory's full path compared without regard to letter case, so two
        // paths differing only in case share one compiler; the instance is built only when a key
        // is first seen.
        return ShaderCompilers.GetOrAdd(
            key,
            _ => new ShaderCompilerCaching(directory));
    }
}
