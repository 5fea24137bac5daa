// Stand-in for SharpDX.D3DCompiler (HLSL compiler binding over d3dcompiler_47): holds compiled bytecode;
// the compiler itself is not available here, so Compile reports a failed compilation.
using System;
using System.IO;

namespace SharpDX.D3DCompiler
{
    public class ShaderBytecode : DisposeBase
    {
        public ShaderBytecode(byte[] buffer)
        {
            Data = buffer ?? throw new ArgumentNullException(nameof(buffer));
        }

        public byte[] Data { get; private set; }

        /// <summary>
        /// Only shaderSource is checked, and only sourceFileName, entryPoint and profile are read,
        /// for the message. Flags, defines, include and secondary data are ignored, whereas SharpDX
        /// passes them to the HLSL compiler. No bytecode is produced, so both Bytecode and the
        /// byte[] conversion of the result are null.
        /// </summary>
        public static CompilationResult Compile(string shaderSource, string entryPoint, string profile,
            ShaderFlags shaderFlags = ShaderFlags.None, EffectFlags effectFlags = EffectFlags.None,
            ShaderMacro[] defines = null, Include include = null, string sourceFileName = "unknown",
            SecondaryDataFlags secondaryDataFlags = SecondaryDataFlags.None, DataStream secondaryData = null)
        {
            if (shaderSource == null) throw new ArgumentNullException(nameof(shaderSource));
            return new CompilationResult(null, Result.Fail,
                $"{sourceFileName}: HLSL compiler (d3dcompiler_47) is not available; {entryPoint} ({profile}) not compiled.");
        }

        public void Save(Stream stream)
        {
            if (Data.Length > 0) stream.Write(Data, 0, Data.Length);
        }

        public static implicit operator byte[](ShaderBytecode shaderBytecode) => shaderBytecode?.Data;

        /// <summary>
        /// Releases nothing, since the bytecode here is only a managed array.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
        }
    }

    public class CompilationResult
    {
        public CompilationResult(ShaderBytecode bytecode, Result resultCode, string message)
        {
            Bytecode = bytecode;
            ResultCode = resultCode;
            Message = message;
        }

        public ShaderBytecode Bytecode { get; }
        public Result ResultCode { get; }
        public string Message { get; }
        public bool HasErrors => ResultCode.Failure;

        public static implicit operator byte[](CompilationResult result) => result?.Bytecode;
    }

    /// <summary>The input signature part of a shader's bytecode (here: the bytecode it was taken from).</summary>
    public class ShaderSignature : DisposeBase
    {
        public ShaderSignature(byte[] data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public byte[] Data { get; }

        public static ShaderSignature GetInputSignature(byte[] shaderBytecode) => new ShaderSignature(shaderBytecode);

        public static implicit operator byte[](ShaderSignature signature) => signature?.Data;

        protected override void Dispose(bool disposing)
        {
        }
    }

    public struct ShaderMacro
    {
        public ShaderMacro(string name, object definition)
        {
            Name = name;
            Definition = definition?.ToString();
        }

        public string Name;
        public string Definition;
    }

    public interface Include : IDisposable
    {
        Stream Open(IncludeType type, string fileName, Stream parentStream);
        void Close(Stream stream);
    }

    public enum IncludeType
    {
        Local = 0,
        System = 1,
    }

    [Flags]
    public enum ShaderFlags
    {
        None = 0,
        Debug = 1,
        SkipValidation = 2,
        SkipOptimization = 4,
        PackMatrixRowMajor = 8,
        PackMatrixColumnMajor = 16,
        PartialPrecision = 32,
        EnableStrictness = 2048,
        IeeeStrictness = 8192,
        OptimizationLevel0 = 16384,
        OptimizationLevel1 = 0,
        OptimizationLevel2 = 49152,
        OptimizationLevel3 = 32768,
        WarningsAreErrors = 262144,
    }

    [Flags]
    public enum EffectFlags
    {
        None = 0,
        ChildEffect = 1,
        AllowSlowOperations = 2,
    }

    [Flags]
    public enum SecondaryDataFlags
    {
        None = 0,
        MergeUavSlots = 1,
        PreserveTemplateSlots = 2,
        RequireTemplateMatch = 4,
    }
}
