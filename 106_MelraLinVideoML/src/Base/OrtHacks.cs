/*
 * Binds a few ONNX Runtime C API functions by hand. The static constructor fetches the API table
 * through OrtGetApiBase and turns six of its entries into delegates held in static fields.
 * VerifySuccess checks a native status pointer; a nonzero status becomes an OnnxRuntimeException
 * built from the error code name and the UTF-8 message, and the status is released afterwards. The
 * nested enums mirror the native error and element type numbering.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using MelraLin.Utils;
using MelraLin.Video.Core;

namespace MelraLin.Video.ML.Base;

public static class OrtHacks
{
    /// <summary>
    /// This is the native library name DllImport resolves for OrtGetApiBase; the rest of the API is
    /// reached only through the table that call returns.
    /// </summary>
    internal const string DllName = "onnxruntime";

    // Cache delegates as static fields - CRITICAL to prevent GC collection!
    public static DOrtGetErrorCode OrtGetErrorCode;
    public static DOrtReleaseStatus OrtReleaseStatus;
    public static DOrtGetExecutionProviderApi OrtGetExecutionProviderApi;
    public static DOrtGetErrorMessage OrtGetErrorMessage;
    public static DOrtAllocatorFree OrtAllocatorFree;
    public static DOrtCreateTensorWithDataAsOrtValue OrtCreateTensorWithDataAsOrtValue;

    [DllImport(DllName, CharSet = CharSet.Ansi)]
    public static extern ref OrtApiBase OrtGetApiBase();

    /// <summary>
    /// Measures the NUL-terminated string by reading bytes one at a time, then decodes that many
    /// bytes as UTF-8. For example, bytes 4F 4B 00 give len 2 and "OK". The finally block frees the
    /// buffer through the allocator even after the empty-string return; with no allocator, the
    /// caller keeps ownership of the memory.
    /// </summary>
    internal static unsafe string StringFromNativeUtf8(IntPtr nativeUtf8, OrtAllocator? allocator = null)
    {
        try
        {
            // Find the length of the UTF-8 string
            int len = 0;
            while (Marshal.ReadByte(nativeUtf8 + len) != 0) len++;

            if (len == 0) return string.Empty;

            // Read the UTF-8 bytes
            byte* bytes = (byte*)nativeUtf8;
            return Encoding.UTF8.GetString(bytes, len);
        }
        finally
        {
            if (allocator != null)
            {
                VerifySuccess(OrtAllocatorFree(allocator.DangerousGetHandle(), nativeUtf8));
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void VerifySuccess(IntPtr nativeStatus)
    {
        // Zero means success, so the common path costs only this comparison.
        if (nativeStatus != IntPtr.Zero)
        {
            // The message must be read while the status still exists. That is why the throw sits
            // inside try and the release sits in finally, after the text has been copied into a
            // managed string.
            try
            {
                var errorCode = OrtGetErrorCode(nativeStatus);
                var errorMessage = GetErrorMessage(nativeStatus);
                throw new OnnxRuntimeException(errorCode, errorMessage);
            }
            finally
            {
                OrtReleaseStatus(nativeStatus);
            }
        }
    }

    private static string GetErrorMessage(IntPtr status)
    {
        return StringFromNativeUtf8(OrtGetErrorMessage(status));
    }

    /// <summary>
    /// Runs once, before any member is first used. It passes 14 as the version argument to GetApi
    /// and converts the needed table entries into typed delegates.
    /// </summary>
    static OrtHacks()
    {
        var api = Marshal.GetDelegateForFunctionPointer<DOrtGetApi>(OrtGetApiBase().GetApi)(14u);
        OrtAllocatorFree = Marshal.GetDelegateForFunctionPointer<DOrtAllocatorFree>(api.AllocatorFree);
        OrtReleaseStatus = Marshal.GetDelegateForFunctionPointer<DOrtReleaseStatus>(api.ReleaseStatus);
        OrtGetExecutionProviderApi = Marshal.GetDelegateForFunctionPointer<DOrtGetExecutionProviderApi>(api.GetExecutionProviderApi);
        OrtCreateTensorWithDataAsOrtValue = Marshal.GetDelegateForFunctionPointer<DOrtCreateTensorWithDataAsOrtValue>(api.CreateTensorWithDataAsOrtValue);
        OrtGetErrorCode = Marshal.GetDelegateForFunctionPointer<DOrtGetErrorCode>(api.GetErrorCode);
        OrtGetErrorMessage = Marshal.GetDelegateForFunctionPointer<DOrtGetErrorMessage>(api.GetErrorMessage);
    }

    // P/Invoke function pointer delegates

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate ref OrtApi DOrtGetApi(uint version);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate ErrorCode DOrtGetErrorCode(IntPtr status);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate void DOrtReleaseStatus(IntPtr statusPtr);

    /// <summary>
    /// Looks up an execution provider's own API table by name and version and returns its pointer
    /// through provider_api; the call's result is a status pointer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate IntPtr DOrtGetExecutionProviderApi(string provider_name, int version, out IntPtr provider_api);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate IntPtr DOrtGetErrorMessage(IntPtr status);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate IntPtr DOrtAllocatorFree(IntPtr allocator, IntPtr p);

    /// <summary>
    /// Creates an OrtValue over a buffer the caller supplies, described by byte length, shape
    /// array, shape rank and element type; the new value comes back through outputValue.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate IntPtr DOrtCreateTensorWithDataAsOrtValue(
        IntPtr allocatorInfo,
        IntPtr dataBufferHandle,
        UIntPtr dataLength,
        long[] shape,
        UIntPtr shapeLength,
        TensorElementType type,
        out IntPtr outputValue);

    /// <summary>
    /// The numbering must mirror the native error codes, because OrtGetErrorCode's result is read
    /// straight into this enum.
    /// </summary>
    public enum ErrorCode
    {
        Ok = 0,
        Fail = 1,
        InvalidArgument = 2,
        NoSuchFile = 3,
        NoModel = 4,
        EngineError = 5,
        RuntimeException = 6,
        InvalidProtobuf = 7,
        ModelLoaded = 8,
        NotImplemented = 9,
        InvalidGraph = 10,
        ShapeInferenceNotRegistered = 11,
        RequirementNotRegistered = 12
    }

    /// <summary>
    /// These values are passed unchanged to the native tensor creation call, so they must keep the
    /// native element type numbering.
    /// </summary>
    public enum TensorElementType
    {
        Float = 1,  // f32
        UInt8 = 2, // u8
        Int8 = 3, // i8
        UInt16 = 4, // u16
        Int16 = 5, // i16
        Int32 = 6, // i32
        Int64 = 7, // i64
        String = 8, // string
        Bool = 9, // bool
        Float16 = 10, // f16
        Double = 11, // f64
        UInt32 = 12, // u32
        UInt64 = 13, // u64
        Complex64 = 14, // c64
        Complex128 = 15, // c128
        BFloat16 = 16, // bf16
        DataTypeMax = 17
    }

    public sealed class OnnxRuntimeException : Exception
    {
        private static readonly Dictionary<ErrorCode, string> errorCodeToString = new()
        {
            { ErrorCode.Ok, "Ok" },
            { ErrorCode.Fail, "Fail" },
            { ErrorCode.InvalidArgument, "InvalidArgument" },
            { ErrorCode.NoSuchFile, "NoSuchFile" },
            { ErrorCode.NoModel, "NoModel" },
            { ErrorCode.EngineError, "EngineError" },
            { ErrorCode.RuntimeException, "RuntimeException" },
            { ErrorCode.InvalidProtobuf, "InvalidProtobuf" },
            { ErrorCode.ModelLoaded, "ModelLoaded" },
            { ErrorCode.NotImplemented, "NotImplemented" },
            { ErrorCode.InvalidGraph, "InvalidGraph" },
            { ErrorCode.ShapeInferenceNotRegistered, "ShapeInferenceNotRegistered" },
            { ErrorCode.RequirementNotRegistered, "RequirementNotRegistered" }
        };

        /// <summary>
        /// Prefixes the message with the code's name. For example, InvalidArgument with "bad shape"
        /// becomes "[ErrorCode:InvalidArgument] bad shape".
        /// </summary>
        internal OnnxRuntimeException(ErrorCode errorCode, string message)
            : base("[ErrorCode:" + errorCodeToString[errorCode] + "] " + message)
        {
        }
    }

    /// <summary>
    /// A plain exception that carries only a message and no native error code.
    /// </summary>
    public sealed class OrtException : Exception
    {
        public OrtException(string message) : base(message) { }
    }
}
