using MotionCatalyst.Logging;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace MelraLin.Video.ML.Base;

public static class OrtUtils
{
    /// <summary>
    /// Read from the managed assembly version; it falls back to "unknown" when no version is
    /// present.
    /// </summary>
    public static string OnnxRuntimeVersion { get; } = 
        typeof(InferenceSession).Assembly.GetName().Version?.ToString() ?? "unknown";
        /// <summary>
        /// Device-related HRESULT codes that indicate a GPU hang/timeout or device removal.
        /// These all mean "device is on fire, nothing works".
        /// </summary>
        public static readonly IReadOnlyList<string> DeviceLostHResultCodes = [
            // Device lost/unresponsive codes
            "887A0005",  // Device removed
            "887A0006",  // Device hung
            "887A0007",  // Device reset
            "887A0020",  // Internal error reported by driver
            
            // Device error codes  
            "887A0004",  // Device driver so old it's not supported
            "8007000E",  // Not enough memory
        ];

        /// <summary>
        /// Checks if an exception indicates a device is unresponsive or lost.
        /// </summary>
        public static bool IsDeviceUnresponsiveError(string message)
        {
            // Null or empty messages are never classified as device loss.
            if (string.IsNullOrEmpty(message)) return false;
            
            // A plain substring match, so a code anywhere in the text, such as inside an HRESULT
            // printed as 0x887A0005, is enough.
            return DeviceLostHResultCodes.Any(code => 
                message.Contains(code, StringComparison.OrdinalIgnoreCase));
        }
        
        /// <summary>
        /// Detects the specific TensorRT EP error for GPUs below Turing (SM 7.5).
        /// </summary>
        public static bool IsTensorRTUnsupportedGpu(string message)
            => message.Contains("Unsupported SM");

        /// <summary>
        /// Detects TensorRT EP engine build/create failures, which can be caused by stale engine
        /// cache, low VRAM, or transient TRT issues. Caller should try disabling the engine cache
        /// and retrying when this is true.
        /// </summary>
        public static bool IsTensorRTEngineCacheError(string message)
            => message.Contains("failed to create engine from network", StringComparison.OrdinalIgnoreCase)
            || message.Contains("failed to build engine", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Any TensorRT-EP-specific failure — owned by TRT, not by us. Caller should fall back to
        /// another backend (typically DirectML) and skip retrying TRT on this GPU/model combo.
        /// </summary>
        public static bool IsTensorRTEngineError(string message)
            => IsTensorRTUnsupportedGpu(message) || IsTensorRTEngineCacheError(message);

        /// <summary>
        /// Detects the CUDA EP's bare-stream "~MyelinGraphContext ... destroying event" assertion,
        /// which fires when a TensorRT-compiled CUDA model (UNet in our case) is torn down on a
        /// different thread than created it. Computation already completed; this is just background
        /// finalizer noise. The dtor leaks the CUDA event handle and the message is benign.
        /// </summary>
        public static bool IsTensorRTDestructorTeardownNoise(string message)
            => message.Contains("~MyelinGraphContext", StringComparison.OrdinalIgnoreCase)
            && message.Contains("destroying event", StringComparison.OrdinalIgnoreCase);


        /// <summary>
        /// Warms up an ONNX inference session by running a dummy forward pass.
        /// This triggers CUDA/DML kernel compilation and memory initialization.
        /// </summary>
        public static void WarmUpSession(InferenceSession session)
        {
            // Any failure, including an unsupported input type from CreateDummyTensor, is logged
            // and swallowed, so a session is still returned when warm-up fails.
            try
            {
                // Create dummy inputs with appropriate shapes based on input metadata
                var dummyInputs = CreateDummyInputs(session);

                // The outputs are only needed for their side effects and are disposed at once.
                using (var results = session.Run(dummyInputs))
                {
                    Log.Model.Debug($"Warmed up session for model");
                }

            }
            catch (Exception ex)
            {
                Log.Model.Warn(ex, $"Failed to warm up session for model");
                // Don't fail model initialization if warmup fails
            }
        }

        private static List<NamedOnnxValue> CreateDummyInputs(InferenceSession session)
        {
            var inputs = new List<NamedOnnxValue>();

            foreach (var inputMeta in session.InputMetadata)
            {
                var inputName = inputMeta.Key;
                var metadata = inputMeta.Value;

                var dummyTensor = CreateDummyTensor(inputName, metadata);
                inputs.Add(dummyTensor);

            }

            return inputs;
        }

        private static NamedOnnxValue CreateDummyTensor(string name, NodeMetadata metadata)
        {
            // Dynamic dimensions (-1) become 1. For example, [-1, 3, 256, 192] gives 1*3*256*192 =
            // 147456 zero elements.
            var shape = metadata.Dimensions.Select(d => d == -1 ? 1 : d).ToArray();
            // The product is an int, so very large shapes overflow without a check.
            var totalSize = shape.Aggregate(1, (acc, dim) => acc * dim);

            // Create tensor based on element type
            if (metadata.ElementType == typeof(Float16))
            {
                var data = new Float16[totalSize];
                var tensor = new DenseTensor<Float16>(data, shape);
                return NamedOnnxValue.CreateFromTensor(name, tensor);
            }
            else if (metadata.ElementType == typeof(Single))
            {
                var data = new float[totalSize];
                var tensor = new DenseTensor<float>(data, shape);
                return NamedOnnxValue.CreateFromTensor(name, tensor);
            }
            else if (metadata.ElementType == typeof(Double))
            {
                var data = new double[totalSize];
                var tensor = new DenseTensor<double>(data, shape);
                return NamedOnnxValue.CreateFromTensor(name, tensor);
            }
            else if (metadata.ElementType == typeof(Int32))
            {
                var data = new int[totalSize];
                var tensor = new DenseTensor<int>(data, shape);
                return NamedOnnxValue.CreateFromTensor(name, tensor);
            }
            else if (metadata.ElementType == typeof(Int64))
            {
                var data = new long[totalSize];
                var tensor = new DenseTensor<long>(data, shape);
                return NamedOnnxValue.CreateFromTensor(name, tensor);
            }
            else
            {
                // Any other input type, such as bool or uint8, throws; WarmUpSession catches this
                // and skips the warm-up.
                throw new NotSupportedException($"Unsupported tensor element type: {metadata.ElementType}");
            }
        }

}
