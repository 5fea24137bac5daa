/*
 * Compiles preprocessed HLSL to bytecode on every call, with no memory or disk cache, and times
 * each compile with a StopwatchScope. Its input checks, error logging and thrown
 * InvalidOperationException match the caching compiler, so callers can swap one for the other.
 */
using MotionCatalyst.Logging;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using TelnoRen.Utilities;
using System;
using System.Text;

namespace MelraLin.Video.Filtering.DirectX.EffectSystem;

public sealed class ShaderCompilerNonCaching : IShaderCompiler
{
    public byte[] GetBytecode(IShaderSource vertexShaderSource,
        string profile, string shaderProcessed, ShaderFlags shaderFlags)
    {
        ArgumentNullException.ThrowIfNull(vertexShaderSource, nameof(vertexShaderSource));
        ArgumentNullException.ThrowIfNull(profile, nameof(profile));
        ArgumentNullException.ThrowIfNull(shaderProcessed, nameof(shaderProcessed));

        if (string.IsNullOrWhiteSpace(vertexShaderSource.ShaderFunctionName))
        {
            throw new ArgumentException("ShaderFunctionName cannot be null or empty.",
                nameof(vertexShaderSource));
        }

        // The scope name joins this class and method with the source and entry point, e.g.
        // "ShaderCompilerNonCaching.GetBytecode(): <source>, Shader compile: PS"; the scope is
        // disposed at method exit, so it times the compile and the bytecode copy.
        string name =
            $"{nameof(ShaderCompilerNonCaching)}.{nameof(GetBytecode)}(): {vertexShaderSource.SourceName}, " +
            $"Shader compile: {vertexShaderSource.ShaderFunctionName}";

        using StopwatchScope scope = new(name);

        CompilationResult compilationResult =
            global::SharpDX.D3DCompiler.ShaderBytecode.Compile(
                ConvertEncoding(shaderProcessed),
                vertexShaderSource.ShaderFunctionName,
                profile,
                shaderFlags,
                EffectFlags.None,
                defines: null,
                include: null,
                sourceFileName: "unknown");

        // A missing Bytecode also counts as failure, so Save below only runs on a usable result.
        if (compilationResult.HasErrors || compilationResult.Bytecode == null)
        {
            Log.Video.Error($"SHADER COMPILATION FAILED for {vertexShaderSource.SourceName}.{vertexShaderSource.ShaderFunctionName}");
            Log.Video.Error($"Compilation Error Message: {compilationResult.Message}");
            throw new InvalidOperationException($"Shader compilation failed: {compilationResult.Message}");
        }

        Log.Video.Debug($"Shader compiled successfully: {vertexShaderSource.SourceName}.{vertexShaderSource.ShaderFunctionName}");

        using System.IO.MemoryStream memory = new();
        compilationResult.Bytecode.Save(memory);
        return memory.ToArray();
    }

    /// <summary>
    /// Round-trips the text through ASCII, which swaps each non-ASCII character for '?', so the
    /// compiler receives plain ASCII.
    /// </summary>
    private static string ConvertEncoding(string shaderSource)
    {
        byte[] utf8Bytes = Encoding.UTF8.GetBytes(shaderSource);
        byte[] asciiBytes = Encoding.Convert(Encoding.UTF8, Encoding.ASCII, utf8Bytes);
        return Encoding.ASCII.GetString(asciiBytes);
    }
}
