/*
 * Turns preprocessed HLSL into compiled bytecode behind two cache layers: an in-memory map of
 * pinned byte arrays capped at 100 entries, and one .cso file per key in the storage directory.
 * GetBytecode hashes the inputs into a key, GetOrAddCachedBytes serves the in-memory copy or calls
 * LoadOrCompileBytes, which reads the file or compiles and writes it while holding a system-wide
 * named mutex for that key. New in-memory entries are queued in insertion order, and
 * EnqueueAndTrim evicts the oldest ones once the cap is passed, releasing their pins.
 */
using MotionCatalyst.Logging;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using TelnoRen.Utilities;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Threading;

namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public sealed class ShaderCompilerCaching : IShaderCompiler
{
    private readonly DirectoryInfo _shaderFileStorageDirectory;

    private const int MaxInMemoryEntries = 100;
    private int _livePinnedBufferCount;

    internal int LivePinnedBufferCount => Volatile.Read(ref _livePinnedBufferCount);

    internal int CachedEntryCount => _shaderBytesCache.Count;

    internal int InsertionOrderCount => _insertionOrder.Count;

    // Canonical, read-only compiled bytes keyed on (source hash, function, profile, flags).
    // Values are held pinned (GCHandle) so no per-call pin/unpin happens on the hot path.
    private readonly ConcurrentDictionary<string, PinnedShaderBytes> _shaderBytesCache = new();
    /// <summary>
    /// Keys in the order they were first stored; cache hits never reorder it, so eviction is
    /// first-in-first-out, not least-recently-used.
    /// </summary>
    private readonly ConcurrentQueue<string> _insertionOrder = new();

    public ShaderCompilerCaching(DirectoryInfo shaderFileStorageDirectory)
    {
        ArgumentNullException.ThrowIfNull(shaderFileStorageDirectory,
            nameof(shaderFileStorageDirectory));

        _shaderFileStorageDirectory = shaderFileStorageDirectory;

        // Ensure directory exists
        Directory.CreateDirectory(_shaderFileStorageDirectory.FullName);
    }

    public byte[] GetBytecode(
        IShaderSource vertexShaderSource,
        string profile,
        string shaderProcessed,
        ShaderFlags shaderFlags)
    {
        ArgumentNullException.ThrowIfNull(vertexShaderSource,
            nameof(vertexShaderSource));
        ArgumentNullException.ThrowIfNull(profile,
            nameof(profile));
        ArgumentNullException.ThrowIfNull(shaderProcessed,
            nameof(shaderProcessed));

        if (string.IsNullOrWhiteSpace(vertexShaderSource.ShaderFunctionName))
        {
            throw new ArgumentException("ShaderFunctionName cannot be null or empty.",
                nameof(vertexShaderSource));
        }

        // The key is an MD5 hash of the source text, entry point, profile and numeric flags joined
        // without separators, so a change in any of them gives a different key and a separate .cso
        // file.
        string cacheKey = TelnoRen.Utilities.Crypto.MD5Hash.FromString(
            $"{shaderProcessed}{vertexShaderSource.ShaderFunctionName}{profile}{(int)shaderFlags}");

        return new ShaderBytecode(GetOrAddCachedBytes(cacheKey, () => LoadOrCompileBytes(vertexShaderSource, profile, shaderProcessed, shaderFlags, cacheKey)));
    }

    /// <summary>
    /// Returns the stored bytes for key, building them with compile on a miss; if compile throws,
    /// the exception propagates and nothing is stored.
    /// </summary>
    internal byte[] GetOrAddCachedBytes(string key, Func<byte[]> compile)
    {
        if (_shaderBytesCache.TryGetValue(key, out PinnedShaderBytes? existing))
        {
            return existing.Bytes;
        }

        // Pinning happens as soon as the candidate exists, so a thread that loses the race below
        // must free it, or the live pin count would stay raised.
        PinnedShaderBytes candidate = new(this, compile());

        // Compile happens outside any lock (it may be slow); this method is thread-safe, GetOrAdd
        // keeps a single winner if two threads race on the same key.
        PinnedShaderBytes stored = _shaderBytesCache.GetOrAdd(key, candidate);
        if (!ReferenceEquals(stored, candidate))
        {
            candidate.Free();
            return stored.Bytes;
        }

        EnqueueAndTrim(key);
        return stored.Bytes;
    }

    /// <summary>
    /// Empties the insertion queue, then removes every key present in the map and frees the pin of
    /// each entry it removed.
    /// </summary>
    internal void ClearCachedBytes()
    {
        while (_insertionOrder.TryDequeue(out _)) { }

        foreach (string key in _shaderBytesCache.Keys)
        {
            if (_shaderBytesCache.TryRemove(key, out PinnedShaderBytes? entry))
            {
                entry.Free();
            }
        }
    }

    /// <summary>
    /// The loop stops once the count is back at the cap, the queue is empty, or the dequeued key is
    /// no longer in the map; with 101 entries, the oldest key is dequeued, removed and unpinned,
    /// leaving 100.
    /// </summary>
    private void EnqueueAndTrim(string key)
    {
        _insertionOrder.Enqueue(key);

        while (!_shaderBytesCache.IsEmpty &&
               _shaderBytesCache.Count > MaxInMemoryEntries &&
               _insertionOrder.TryDequeue(out string? oldKey) &&
               _shaderBytesCache.TryRemove(oldKey, out PinnedShaderBytes? removed))
        {
            removed.Free();
        }
    }

    /// <summary>
    /// Failures to read or write the cache file are logged and absorbed, while a failed compile
    /// throws InvalidOperationException to the caller.
    /// </summary>
    private byte[] LoadOrCompileBytes(
        IShaderSource vertexShaderSource,
        string profile,
        string shaderProcessed,
        ShaderFlags shaderFlags,
        string key)
    {
        string fileName = "shader_" + key + ".cso";
        FileInfo cacheFile = new FileInfo(Path.Combine(
            _shaderFileStorageDirectory.FullName, fileName));

        using Mutex shaderFileMutex = new Mutex(false, @"Global\ShaderFileCache_" + key);

        // handles the application being run in several processes at once (system-wide named mutex)
        try
        {
            // Waiting without a timeout serializes all threads and processes working on this key,
            // so one compiles and writes the file while the others wait and then find it on disk.
            shaderFileMutex.WaitOne();
        }
        catch (AbandonedMutexException)
        {
            // The previous owner exited without releasing; this thread now owns the mutex.
        }

        try
        {
            if (cacheFile.Exists)
            {
                try
                {
                    // If the read fails, the file is deleted where possible and control falls
                    // through to a fresh compile.
                    return File.ReadAllBytes(cacheFile.FullName);
                }
                catch (Exception readException)
                {
                    Log.Video.Warn(readException,
                        $"Failed to read cached shader bytecode from {cacheFile.FullName}; recompiling.");
                    try
                    {
                        cacheFile.Delete();
                    }
                    catch
                    {
                        // ignore cleanup failure
                    }
                }
            }

            byte[] compiled;

            // 🔴 Only compile if not cached
            using (new StopwatchScope(
                $"ShaderFileCache.{nameof(GetBytecode)}(): {vertexShaderSource.SourceName}, " +
                $"Shader compile: {vertexShaderSource.ShaderFunctionName}"))
            {
                // Encoding.ASCII replaces each character it cannot encode with '?', so, for
                // example, an accented letter in an HLSL comment reaches the compiler as '?'.
                string source = ConvertEncoding(shaderProcessed);

                // The entry-point name plus .hlsl is passed only as the source name used in
                // compiler messages; no include handler is given, so #include directives cannot be
                // resolved.
                CompilationResult result =
                global::SharpDX.D3DCompiler.ShaderBytecode.Compile(
                    source,
                    vertexShaderSource.ShaderFunctionName,
                    profile,
                    shaderFlags,
                    EffectFlags.None,
                    defines: null,
                    include: null,
                    sourceFileName:
                        !string.IsNullOrEmpty(vertexShaderSource.ShaderFunctionName) ? vertexShaderSource.ShaderFunctionName + ".hlsl" : "unknown_shader.hlsl");

                // A null Bytecode is treated as an error so Save below only runs on a usable
                // result; the exception leaves through the finally that releases the mutex.
                if (result.HasErrors || result.Bytecode == null)
                {
                    Log.Video.Error($"SHADER COMPILATION FAILED for {vertexShaderSource.SourceName}.{vertexShaderSource.ShaderFunctionName}");
                    Log.Video.Error($"Compilation Error Message: {result.Message}");
                    throw new InvalidOperationException(
                        $"Shader compilation failed: {result.Message}");
                }

                Log.Video.Debug($"Shader compiled successfully: {vertexShaderSource.SourceName}.{vertexShaderSource.ShaderFunctionName}");
                
                using MemoryStream memory = new MemoryStream();
                result.Bytecode.Save(memory);
                compiled = memory.ToArray();
            }

            // ✅ Save to cache — runs with OR without the stopwatch scope
            try
            {
                Directory.CreateDirectory(cacheFile.DirectoryName!);

                // Write to a temporary file first, then move it into place.
                string tempFile = cacheFile.FullName + ".tmp";
                // The bytes go to a .tmp sibling and are flushed to disk first, so the .cso name
                // is given to a file only after all of its bytes are written.
                using (FileStream stream = new FileStream(
                    tempFile,
                    FileMode.Create,
                    FileAccess.Write,
                    FileShare.None))
                {
                    stream.Write(compiled, 0, compiled.Length);
                    stream.Flush(flushToDisk: true);
                }

                // File.Replace requires the destination to exist, and this File.Move overload
                // throws if it does, so the branch picks the call that fits.
                if (cacheFile.Exists)
                {
                    File.Replace(tempFile, cacheFile.FullName, null);
                }
                else
                {
                    File.Move(tempFile, cacheFile.FullName);
                }

                Log.Video.Debug($"Shader bytecode cached to: {cacheFile.FullName}");
            }
            catch (Exception cacheEx)
            {
                // A failed write only costs the disk copy: the leftover .tmp file is removed if
                // possible and the compiled bytes are still returned.
                Log.Video.Warn(cacheEx, $"Failed to cache shader bytecode to {cacheFile.FullName}, continuing without caching");
                try
                {
                    string tempFilePath = cacheFile.FullName + ".tmp";
                    if (File.Exists(tempFilePath))
                        File.Delete(tempFilePath);
                }
                catch { }
            }

            return compiled;
        }
        finally
        {
            try
            {
                // Release runs even when compilation threw; its exceptions are swallowed so they
                // cannot replace the exception already in flight.
                shaderFileMutex.ReleaseMutex();
            }
            catch { }
        }
    }

    // Convert UTF-8 to ASCII
    private static string ConvertEncoding(string shaderSource)
    {
        byte[] utf8Bytes = System.Text.Encoding.UTF8.GetBytes(shaderSource);
        byte[] asciiBytes = System.Text.Encoding.Convert(
            System.Text.Encoding.UTF8, System.Text.Encoding.ASCII, utf8Bytes);
        return System.Text.Encoding.ASCII.GetString(asciiBytes);
    }

    private sealed class PinnedShaderBytes
    {
        public readonly byte[] Bytes;

        // Non-readonly so Free() can release it.
        private GCHandle _handle;

        private readonly ShaderCompilerCaching _owner;

        public PinnedShaderBytes(ShaderCompilerCaching owner, byte[] bytes)
        {
            _owner = owner;
            Bytes = bytes;

            _handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Interlocked.Increment(ref _owner._livePinnedBufferCount);
        }

        public void Free()
        {
            // IsAllocated turns false after the first Free on this field, so a second call neither
            // frees again nor decrements the live count twice.
            if (_handle.IsAllocated)
            {
                _handle.Free();
                Interlocked.Decrement(ref _owner._livePinnedBufferCount);
            }
        }
    }
}
