using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core.GPU;
using MelraLin.Video.ML.Components;
using MotionCatalyst.Logging;
using Microsoft.ML.OnnxRuntime;
using SharpDX.Direct3D12;
using TelnoRen.Installation.Info;
using TelnoRen.Utilities.Crypto;
using System.Runtime.CompilerServices;
using System.Text;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.ML.Base;

/// <summary>
/// Caches one ORT session per InferenceOptions and hands out shared references to it. All cache and
/// DirectML state changes happen under _syncRoot. Native disposal happens outside that lock, once
/// the entries have been detached.
/// </summary>
public sealed class OnnxRuntimeModel : IDisposable
{
    private readonly ComponentsLoader _componentsLoader;
    private readonly bool _debug;
    private readonly bool _fallbackToCpu;
    private DirectMLDevice? _dmlDevice;
    /// <summary>
    /// When the device is passed in, it belongs to the caller, so Dispose and ResetDirectMlContext
    /// only drop the reference and never dispose it.
    /// </summary>
    private readonly bool _ownsDmlDevice;
    private DirectMLContext? _sharedDmlContext;
    private bool _isDisposed;
    private readonly IApplicationPaths _applicationPaths;

    // TRT engines are keyed on (model, fp16) alone, but a compiled engine is an opaque binary
    // coupled to the exact TensorRT build it was compiled against. When the install is upgraded and
    // the bundled TRT jumps major versions, a new binary reads an older engine and dies in
    // createExecutionContext with a bare STATUS_ACCESS_VIOLATION. This marker lets us detect that
    // and evict.
    internal const string VersionMarkerFileName = "engine.versions";

    // Tuple stores refs explicitly because frequently accessed
    private readonly Dictionary<InferenceOptions, (
        Ref<InferenceSession> session,
        SessionOptions sessionOptions,
        DirectMLContext? dmlContext,
        SessionInvalidationToken token
        )> _inferenceSessions = new();

    private readonly Lock _syncRoot = new();

    public OnnxRuntimeModel(IApplicationPaths applicationPaths, bool debug = false, DirectMLDevice? dmlDevice = null, bool fallbackToCpu = false)
    {
        _componentsLoader = new ComponentsLoader(applicationPaths);
        _applicationPaths = applicationPaths;
        _debug = debug;
        _dmlDevice = dmlDevice;
        _ownsDmlDevice = dmlDevice == null;
        _fallbackToCpu = fallbackToCpu;
    }

    /// <summary>
    /// ORT allows one environment per process. A second create throws OnnxRuntimeException, which
    /// is swallowed so the process keeps the first environment and its logger.
    /// </summary>
    static OnnxRuntimeModel()
    {
        try
        {
            EnvironmentCreationOptions opts = new EnvironmentCreationOptions { loggingFunction = OrtLog };
            OrtEnv.CreateInstanceWithOptions(ref opts);
        }
        catch (OnnxRuntimeException)
        {
            // Environment already created
        }
    }

    /// <summary>
    /// Pre-initializes the ONNX Runtime environment on a background thread
    /// to avoid blocking the UI thread during first use.
    /// </summary>
    public static Task WarmUpAsync()
    {
        // Running the static constructor creates the ORT environment off the calling thread. A
        // later first use then finds it already built.
        return Task.Run(() => RuntimeHelpers.RunClassConstructor(typeof(OnnxRuntimeModel).TypeHandle));
    }

    /// <summary>
    /// Gets or creates a DirectML device for shared execution across multiple models.
    /// </summary>
    public DirectMLDevice GetOrCreateDirectMLDevice(int deviceId = 0)
    {
        lock (_syncRoot)
        {
            if (_dmlDevice == null)
            {
                _dmlDevice = new DirectMLDevice(_debug, deviceId);
            }
            return _dmlDevice;
        }
    }

    /// <summary>
    /// Gets the DirectML command queue for the given inference options.
    /// Returns the per-session queue if this session has its own DirectML context,
    /// falling back to the shared queue.
    /// </summary>
    public CommandQueue? GetDirectMLCommandQueue(InferenceOptions inferenceOptions)
    {
        lock (_syncRoot)
        {
            // A per-session DirectML context takes precedence over the shared one. Unknown options
            // still get the shared queue, which may be null.
            if (_inferenceSessions.TryGetValue(inferenceOptions, out var sessionData))
            {
                return (sessionData.dmlContext ?? _sharedDmlContext)?.DmlCommandQueue;
            }
            return _sharedDmlContext?.DmlCommandQueue;
        }
    }

    public void Dispose()
    {
        // Entries are copied and cleared under the lock, then torn down outside it.
        // ForceDisposeSession waits on inference locks that running inference may hold, and that
        // wait must not happen while _syncRoot is held.
        List<(InferenceOptions key, Ref<InferenceSession> session, SessionOptions sessionOptions, DirectMLContext? dmlCtx, SessionInvalidationToken token)> sessionsCopy;
        ComponentsLoader? componentsLoaderToDispose;
        DirectMLContext? sharedDmlContextToDispose;
        DirectMLDevice? dmlDeviceToDispose = null;

        lock (_syncRoot)
        {
            // Makes a repeated Dispose a no-op.
            if (_isDisposed) return;
            _isDisposed = true;
            sessionsCopy = _inferenceSessions.Select(kv => (kv.Key, kv.Value.session, kv.Value.sessionOptions, kv.Value.dmlContext, kv.Value.token)).ToList();
            _inferenceSessions.Clear();
            sharedDmlContextToDispose = _sharedDmlContext;
            _sharedDmlContext = null;
            if (_ownsDmlDevice)
            {
                dmlDeviceToDispose = _dmlDevice;
            }
            _dmlDevice = null;
            componentsLoaderToDispose = _componentsLoader;
        }

        // Teardown goes session, then its own context, then the shared context, then the device.
        // Each session is freed before the DirectML objects it was created on.
        foreach (var (key, session, _, dmlCtx, token) in sessionsCopy)
        {
            ForceDisposeSession(key, session, dmlCtx, token);
            // Drops the cache's reference after the native session has already been force-disposed
            // under its inference lock.
            session.Dispose();
            dmlCtx?.Dispose();
        }

        sharedDmlContextToDispose?.Dispose();
        dmlDeviceToDispose?.Dispose();
        componentsLoaderToDispose?.Dispose();
    }

    public InferenceSessionWrapper GetInferenceSession(InferenceOptions inferenceOptions)
    {
        lock (_syncRoot)
        {
            // A cache hit shares the existing session. Every caller gets its own reference plus
            // the same invalidation token.
            if (_inferenceSessions.TryGetValue(inferenceOptions, out var existingData))
            {
                return new InferenceSessionWrapper(inferenceOptions, existingData.session.Share(), IsDmlWithSharedContext(inferenceOptions, existingData.dmlContext), existingData.token);
            }

            DirectMLContext? dmlCtx = null;
            // Creation runs under _syncRoot, so two threads asking for the same options never
            // build two sessions.
            var sessionRef = CreateInferenceSession(inferenceOptions, out var sessionOpts, out dmlCtx);

            try
            {
                var token = new SessionInvalidationToken();
                // The cache stores this same Ref, and the creation reference is released in the
                // finally. From then on only the wrappers' shares keep the count up. When the last
                // wrapper is disposed, OnZeroReferences removes the entry.
                _inferenceSessions[inferenceOptions] = (sessionRef, sessionOpts, dmlCtx, token);
                return new InferenceSessionWrapper(inferenceOptions, sessionRef.Share(), IsDmlWithSharedContext(inferenceOptions, dmlCtx), token);
            }
            finally
            {
                sessionRef.Dispose();
            }
        }
    }

    /// <summary>
    /// True only for DirectML sessions without their own context. Those share one command queue, so
    /// inference on them is serialized by the global DirectML lock.
    /// </summary>
    private static bool IsDmlWithSharedContext(InferenceOptions options, DirectMLContext? perSessionContext)
    {
        return options.ExecutionProviderConfig.Provider == ExecutionProviderEnum.DirectML && perSessionContext == null;
    }

    /// <summary>
    /// Disposes a session while holding its inference lock (the global DirectML lock for
    /// sessions on the shared DirectML context), then marks its token as invalidated.
    /// </summary>
    private static void ForceDisposeSession(InferenceOptions key, Ref<InferenceSession> session, DirectMLContext? dmlCtx, SessionInvalidationToken token)
    {
        // Takes the same lock that inference on this session uses. This keeps the native session
        // from being freed in the middle of a Run.
        var sessionLock = IsDmlWithSharedContext(key, dmlCtx)
            ? InferenceSessionSynchronizer.GlobalDirectMlLock
            : InferenceSessionSynchronizer.GetSessionLock(session.Value);

        sessionLock.Wait();
        try
        {
            // The per-session lock entry is dropped before disposal so the synchronizer keeps
            // nothing for a dead session.
            InferenceSessionSynchronizer.RemoveSessionLock(session.Value);
            session.Value.Dispose();
            // Set last, and still inside the lock, so any holder of a wrapper that gets the lock
            // next sees the session as unusable.
            token.IsInvalidated = true;
        }
        finally
        {
            sessionLock.Release();
        }
    }

    /// <summary>
    /// Clears all cached inference sessions for the given execution provider.
    /// Sessions are removed unconditionally; ForceDisposeSession handles locking.
    /// For DML, the shared DirectMLContext is also disposed and the device budget is reset.
    /// </summary>
    public void ClearSessionsForProvider(ExecutionProviderEnum provider)
    {
        List<(InferenceOptions key, Ref<InferenceSession> session, SessionOptions sessionOptions, DirectMLContext? dmlCtx, SessionInvalidationToken token)> sessionsToDispose;
        DirectMLContext? sharedDmlContextToDispose = null;

        lock (_syncRoot)
        {
            var keys = _inferenceSessions.Where(kv => kv.Key.ExecutionProviderConfig.Provider == provider).Select(kv => kv.Key).ToList();
            // If nothing matches, the shared DirectML context and budget are left alone.
            if (keys.Count == 0) return;

            sessionsToDispose = keys.Select(k => (k, _inferenceSessions[k].session, _inferenceSessions[k].sessionOptions, _inferenceSessions[k].dmlContext, _inferenceSessions[k].token)).ToList();
            foreach (var key in keys)
            {
                _inferenceSessions.Remove(key);
            }

            if (provider == ExecutionProviderEnum.DirectML)
            {
                sharedDmlContextToDispose = _sharedDmlContext;
                _sharedDmlContext = null;
                // Per-session budget reservations belonged to the sessions removed above.
                // Resetting lets new sessions reserve per-session queues again.
                _dmlDevice?.ResetBudget();
            }
        }

        foreach (var (key, session, _, dmlCtx, token) in sessionsToDispose)
        {
            ForceDisposeSession(key, session, dmlCtx, token);
            session.Dispose();
            dmlCtx?.Dispose();
        }

        sharedDmlContextToDispose?.Dispose();
        Log.Model.Debug($"Cleared {sessionsToDispose.Count} cached session(s) for {provider}");
    }

    /// <summary>
    /// Resets the DirectML sessions, the shared DirectML context and the owned device
    /// when the given options use the DirectML execution provider.
    /// </summary>
    public void ResetDirectMlContext(InferenceOptions inferenceOptions)
    {
        if (inferenceOptions.ExecutionProviderConfig.Provider == ExecutionProviderEnum.DirectML)
        {
            ResetDirectMlContext();
        }
    }

    /// <summary>
    /// Unlike ClearSessionsForProvider, this also drops the device. The next DirectML session then
    /// builds a fresh device through LoadDirectML.
    /// </summary>
    public void ResetDirectMlContext()
    {
        List<(InferenceOptions key, Ref<InferenceSession> session, SessionOptions sessionOptions, DirectMLContext? dmlCtx, SessionInvalidationToken token)> cachedDirectMlSessions;
        DirectMLContext? sharedDmlContextToDispose;
        DirectMLDevice? dmlDeviceToDispose = null;

        lock (_syncRoot)
        {
            var directMlKeys = _inferenceSessions.Where(kv => kv.Key.ExecutionProviderConfig.Provider == ExecutionProviderEnum.DirectML).Select(kv => kv.Key).ToList();
            cachedDirectMlSessions = directMlKeys.Select(k => (k, _inferenceSessions[k].session, _inferenceSessions[k].sessionOptions, _inferenceSessions[k].dmlContext, _inferenceSessions[k].token)).ToList();
            foreach (var key in directMlKeys)
            {
                _inferenceSessions.Remove(key);
            }

            sharedDmlContextToDispose = _sharedDmlContext;
            _sharedDmlContext = null;
            _dmlDevice?.ResetBudget();
            if (_ownsDmlDevice)
            {
                dmlDeviceToDispose = _dmlDevice;
            }
            _dmlDevice = null;
        }

        foreach (var (key, session, _, dmlCtx, token) in cachedDirectMlSessions)
        {
            ForceDisposeSession(key, session, dmlCtx, token);
            session.Dispose();
            dmlCtx?.Dispose();
        }

        sharedDmlContextToDispose?.Dispose();
        dmlDeviceToDispose?.Dispose();
    }

    public void ResetTensorRTSession(InferenceOptions inferenceOptions)
    {
        if (inferenceOptions.ExecutionProviderConfig.Provider != ExecutionProviderEnum.TensorRT) return;
        // The engine cache is deleted even when no session is cached. The next creation then
        // recompiles instead of reloading a possibly broken engine.
        DeleteTensorRTCacheForModel(inferenceOptions);

        (Ref<InferenceSession> session, SessionOptions sessionOptions, DirectMLContext? dmlCtx, SessionInvalidationToken token) sessionState;
        lock (_syncRoot)
        {
            // Removes the entry under the lock but disposes outside it, for the same reason as in
            // Dispose.
            if (!_inferenceSessions.Remove(inferenceOptions, out sessionState)) return;
        }

        var (session, _, dmlCtx, token) = sessionState;
        ForceDisposeSession(inferenceOptions, session, dmlCtx, token);
        session.Dispose();
        dmlCtx?.Dispose();
    }

    private static void OrtLog(IntPtr param, OrtLoggingLevel severity, string category, string logid, string codelocation, string message)
    {
        switch (severity)
        {
            case OrtLoggingLevel.ORT_LOGGING_LEVEL_VERBOSE:
                Log.Video.Trace(message);
                break;
            case OrtLoggingLevel.ORT_LOGGING_LEVEL_INFO:
                Log.Video.Info(message);
                break;
            case OrtLoggingLevel.ORT_LOGGING_LEVEL_WARNING:
                Log.Video.Warn(message);
                break;
            case OrtLoggingLevel.ORT_LOGGING_LEVEL_ERROR:
                // Known noisy errors are downgraded to warnings, so the message is still logged
                // but not at error level.
                if (ShouldErrorBeMuted(message))
                {
                    Log.Video.Warn(message);
                }
                else
                {
                    Log.Video.Error(message);
                }
                break;
            case OrtLoggingLevel.ORT_LOGGING_LEVEL_FATAL:
                Log.Video.Fatal(message);
                break;
            default:
                // Any unknown severity throws from inside the native logging callback.
                throw new ArgumentOutOfRangeException(nameof(severity), severity, null);
        }
    }

    /// <summary>
    /// Decides whether an ORT ERROR should be logged as a warning instead:
    /// TensorRT engine errors, TensorRT teardown noise and device-lost node failures.
    /// </summary>
    internal static bool ShouldErrorBeMuted(string message)
    {
        return OrtUtils.IsTensorRTEngineError(message)
            || OrtUtils.IsTensorRTDestructorTeardownNoise(message)
            || IsDeviceLostNodeFailure(message);
    }

    /// <summary>
    /// Matches a node execution failure ("Non-zero status code returned while running")
    /// that reports an unresponsive device, except failures carrying HRESULT 8007000E.
    /// </summary>
    private static bool IsDeviceLostNodeFailure(string message)
    {
        // Failures that also carry 8007000E are not muted, so they still log as errors.
        return message.Contains("Non-zero status code returned while running", StringComparison.Ordinal)
            && !message.Contains("8007000E", StringComparison.OrdinalIgnoreCase)
            && OrtUtils.IsDeviceUnresponsiveError(message);
    }

    private Ref<InferenceSession> CreateInferenceSession(InferenceOptions inferenceOptions, out SessionOptions sessionOptions, out DirectMLContext? dmlContext)
    {
        sessionOptions = new SessionOptions();
        dmlContext = null;

        if (_debug)
        {
            sessionOptions.LogSeverityLevel = OrtLoggingLevel.ORT_LOGGING_LEVEL_VERBOSE;
        }
        else
        {
            sessionOptions.LogSeverityLevel = OrtLoggingLevel.ORT_LOGGING_LEVEL_ERROR;
        }

        // Resolved once up front. For TensorRT it is replaced with the cached copy, so the session
        // loads from the cache directory where the engine files live.
        var modelFileInfo = ResolveModelPath(inferenceOptions.ModelDefinition.ModelFileInfo);
        try
        {
            sessionOptions.GraphOptimizationLevel = GraphOptimizationLevel.ORT_ENABLE_ALL;

            // This checks install files only. The provider branches below check again and also
            // test for a GPU.
            if (inferenceOptions.ExecutionProviderConfig.Provider != ExecutionProviderEnum.CPU && !AreComponentsAvailable(inferenceOptions.ExecutionProviderConfig.Provider))
            {
                throw new PlatformNotSupportedException($"Components required for {inferenceOptions.ExecutionProviderConfig.Provider} execution provider are not installed. Please see https://support.example/articles/install-components");
            }

            switch (inferenceOptions.ExecutionProviderConfig.Provider)
            {
                case ExecutionProviderEnum.CPU:
                    // Parallel mode applies only to CPU. DirectML switches to sequential mode, and
                    // CUDA sets its own mode.
                    sessionOptions.ExecutionMode = ExecutionMode.ORT_PARALLEL;
                    sessionOptions.EnableMemoryPattern = true;
                    break;
                case ExecutionProviderEnum.DirectML:
                    dmlContext = LoadDirectML(sessionOptions, inferenceOptions);
                    break;
                case ExecutionProviderEnum.TensorRT:
                    modelFileInfo = LoadTensorRT(inferenceOptions, sessionOptions);
                    break;
                case ExecutionProviderEnum.CUDA:
                    LoadCuda(sessionOptions, inferenceOptions);
                    break;
            }


            // Appended after the GPU provider, so it only takes the nodes that provider cannot
            // run. It is the only provider when DirectML finds no GPU and CPU fallback is allowed.
            sessionOptions.AppendExecutionProvider_CPU(1);

            var session = new InferenceSession(inferenceOptions.ModelDefinition.LoadModelBytes(modelFileInfo), sessionOptions);
            Log.Model.Debug($"Created ORT session for model: {inferenceOptions.ModelDefinition.Name}, EP: {inferenceOptions.ExecutionProviderConfig}, Batch Size: {inferenceOptions.BatchSize}");
            // The SessionOptions are tied to the session's lifetime. The zero-reference callback
            // removes the cache entry once the last share is released.
            var ownedOptions = sessionOptions;
            return session.OwnWith(sessionOptions).OnZeroReferences(() =>
            {
                DirectMLContext? dmlContextToDispose = null;
                lock (_syncRoot)
                {
                    if (_inferenceSessions.TryGetValue(inferenceOptions, out var entry) && ReferenceEquals(entry.sessionOptions, ownedOptions))
                    {
                        _inferenceSessions.Remove(inferenceOptions);
                        InferenceSessionSynchronizer.RemoveSessionLock(session);
                        if (entry.dmlContext != null)
                        {
                            dmlContextToDispose = entry.dmlContext;
                            _dmlDevice?.ReleaseSessionBudget(inferenceOptions.ModelDefinition.ModelDetailName);
                        }
                    }
                }
                if (dmlContextToDispose != null)
                {
                    // This runs before the last release frees the session, and the context must
                    // outlive the session, so the session is freed first (a repeat is a no-op).
                    session.Dispose();
                    dmlContextToDispose.Dispose();
                }
            });
        }
        catch (Exception ex)
        {
            Log.Model.Warn(ex, $"Not able to create inference session for {inferenceOptions}");
            // A missing model file says nothing about the engine cache, so that cache is kept. Any
            // other TensorRT failure deletes the cache before the exception is rethrown.
            if (inferenceOptions.ExecutionProviderConfig.Provider == ExecutionProviderEnum.TensorRT && ex is not FileNotFoundException)
            {
                DeleteTensorRTCacheForModel(inferenceOptions);
                if (OrtUtils.IsTensorRTUnsupportedGpu(ex.Message))
                {
                    throw new NotSupportedException("Your GPU might not be supported by the TensorRT execution provider. Please see https://support.example/articles/components-settings");
                }
            }

            throw;
        }
    }

    public void DeleteTensorRTCacheForModel(InferenceOptions options)
    {
        // GetCachedTensorRTModelFile creates the directory and writes its marker, so the Exists
        // check is normally true here.
        var cacheDir = GetCachedTensorRTModelFile(options).Directory;
        if (cacheDir != null && cacheDir.Exists)
        {
            cacheDir.Delete(true);
            Log.Video.Warn($"Cleaned TensorRT cache for model due to error: {cacheDir.FullName}");
        }
    }

    private DirectMLContext? LoadDirectML(SessionOptions sessionOptions, InferenceOptions inferenceOptions)
    {
        var bestDevice = CheckGpu();

        // Support CPU only scenario
        if (bestDevice < 0) return null;

        if (!AreComponentsAvailable(ExecutionProviderEnum.DirectML))
        {
            throw new PlatformNotSupportedException("DirectML components not found or not installed");
        }

        // ExecutionMode.ORT_PARALLEL is incompatable with DirectML https://github.com/microsoft/onnxruntime/issues/14276
        sessionOptions.ExecutionMode = ExecutionMode.ORT_SEQUENTIAL;
        sessionOptions.EnableMemoryPattern = false;

        // The device is created lazily on the best GPU. A caller-supplied device is used as given,
        // whatever its device id.
        _dmlDevice ??= new DirectMLDevice(_debug, bestDevice);

        var sessionKey = inferenceOptions.ModelDefinition.ModelDetailName;
        // The budget is keyed by model detail name. If the reservation succeeds, this session gets
        // its own command queue; otherwise it joins the shared context.
        if (_dmlDevice.TryReserveSessionBudget(sessionKey))
        {
            try
            {
                var perSessionContext = new DirectMLContext(_dmlDevice);
                perSessionContext.AppendExecutionProvider(sessionOptions);
                return perSessionContext;
            }
            catch (SharpDX.SharpDXException ex)
            {
                // The reservation is returned when queue creation fails, so a failed attempt does
                // not use up budget.
                _dmlDevice.ReleaseSessionBudget(sessionKey);
                Log.Analysis.Warn(ex, $"Per-session command queue allocation failed for '{sessionKey}'; falling back to shared DirectML context");
            }
        }

        // Only the shared path returns null. GetInferenceSession relies on that null to decide
        // that inference needs the global DirectML lock.
        _sharedDmlContext ??= new DirectMLContext(_dmlDevice);
        _sharedDmlContext.AppendExecutionProvider(sessionOptions);
        return null;
    }

    private void LoadCuda(SessionOptions sessionOptions, InferenceOptions inferenceOptions)
    {
        CheckGpu();
        if (!AreComponentsAvailable(ExecutionProviderEnum.CUDA))
        {
            throw new PlatformNotSupportedException("CUDA components not found or not installed");
        }
        // The CUDA and cuDNN libraries are loaded before the provider is appended, because the
        // CUDA provider needs them at session creation.
        _componentsLoader.LoadComponent(Components.Components.CUDA);
        _componentsLoader.LoadComponent(Components.Components.CUDNN);

        sessionOptions.ExecutionMode = ExecutionMode.ORT_PARALLEL;

        // https://onnxruntime.ai/docs/execution-providers/CUDA-ExecutionProvider.html#cuda-provider-options
        var cudaOptions = new OrtCUDAProviderOptions();

        // Build CUDA provider configuration
        var providerOptions = new Dictionary<string, string>
        {
            { "cudnn_conv_algo_search", "EXHAUSTIVE" }
        };

        // Enable CUDA Graph if requested
        if (inferenceOptions.EnableIOBinding)
        {
            providerOptions.Add("enable_cuda_graph", "true");
            Log.Model.Debug("CUDA Graph enabled for model: " + inferenceOptions.ModelDefinition.Name);
        }

        // Only use user-provided compute stream when explicitly configured
        // This allows ORT to manage its own stream for standalone use (tests, etc.)
        if (inferenceOptions.CudaStream != IntPtr.Zero)
        {
            // The stream is passed as the decimal text of the pointer value.
            providerOptions["has_user_compute_stream"] = "1";
            providerOptions["user_compute_stream"] = inferenceOptions.CudaStream.ToString();
            Log.Model.Info($"Using shared CUDA stream 0x{inferenceOptions.CudaStream:X} for model: {inferenceOptions.ModelDefinition.Name}");
        }

        cudaOptions.UpdateOptions(providerOptions);
        sessionOptions.AppendExecutionProvider_CUDA(cudaOptions);
    }

    private FileInfo LoadTensorRT(InferenceOptions inferenceOptions, SessionOptions sessionOptions)
    {
        CheckGpu();
        if (!AreComponentsAvailable(ExecutionProviderEnum.TensorRT))
        {
            throw new PlatformNotSupportedException("TensorRT components not found or not installed");
        }
        // Load CUDA
        _componentsLoader.LoadComponent(Components.Components.CUDA);
        _componentsLoader.LoadComponent(Components.Components.CUDNN);

        // Load TensorRT
        _componentsLoader.LoadComponent(Components.Components.TensorRT);

        // https://onnxruntime.ai/docs/execution-providers/TensorRT-ExecutionProvider.html
        var modelCacheFile = GetCachedTensorRTModelFile(inferenceOptions);
        // A copy of the model lives in the cache directory. TensorRT writes the engine and context
        // model next to it, so deleting the directory removes all of them together.
        if (!modelCacheFile.Exists)
        {
            // File.Copy throws if the source model does not exist. With a missing model this
            // surfaces as FileNotFoundException, which the catch in CreateInferenceSession uses to
            // keep the cache.
            File.Copy(ResolveModelPath(inferenceOptions.ModelDefinition.ModelFileInfo).FullName, modelCacheFile.FullName);
        }

        var tensorRTOptions = new OrtTensorRTProviderOptions();

        // Build TensorRT provider configuration
        var providerOptions = new Dictionary<string, string>
        {
            { "trt_engine_cache_enable", "true" },
            { "trt_dump_ep_context_model", "true" },
            { "trt_ep_context_file_path", Path.Combine(modelCacheFile.DirectoryName!, inferenceOptions.BatchSize.ToString()) }
        };

        // Enable CUDA Graph for TensorRT if requested
        // Note: CUDA Graph requires all input/output shapes to be known at graph capture time
        if (inferenceOptions.EnableIOBinding)
        {
            providerOptions.Add("trt_cuda_graph_enable", "true");
            Log.Model.Debug("TensorRT CUDA Graph enabled for model: " + inferenceOptions.ModelDefinition.Name);
        }

        if (inferenceOptions.ExecutionProviderConfig.TensorRTUseFP16)
        {
            providerOptions.Add("trt_fp16_enable", "true");
        }

        // Only use user-provided compute stream when explicitly configured
        // This allows ORT to manage its own stream for standalone use (tests, etc.)
        if (inferenceOptions.CudaStream != IntPtr.Zero)
        {
            // Unlike CUDA, no has_user_compute_stream flag is set here; only the stream value is
            // passed.
            providerOptions["user_compute_stream"] = inferenceOptions.CudaStream.ToString();
            Log.Model.Info($"Using shared CUDA stream 0x{inferenceOptions.CudaStream:X} for TensorRT model: {inferenceOptions.ModelDefinition.Name}");
        }

        tensorRTOptions.UpdateOptions(providerOptions);
        sessionOptions.AppendExecutionProvider_Tensorrt(tensorRTOptions);

        return modelCacheFile;
    }

    /// <summary>
    /// Provider-level component availability check. DirectML and CPU are
    /// inbox on Windows; CUDA and TensorRT are checked against the install layout.
    /// </summary>
    public bool AreComponentsAvailable(ExecutionProviderEnum provider)
    {
        try
        {
            switch (provider)
            {
                case ExecutionProviderEnum.CPU:
                    // CPU is native ONNX runtime - always available
                    return true;

                case ExecutionProviderEnum.DirectML:
                    // DirectML is built into Windows systems
                    return true;

                case ExecutionProviderEnum.CUDA:
                    // Check if CUDA and CUDNN are installed (absolute, so no CWD dependency)
                    var cudaPath = Path.Combine(_applicationPaths.ComponentsDir.FullName, Components.Components.CUDA.Folder, Components.Components.CUDA.SubFolder);
                    var cudnnPath = Path.Combine(_applicationPaths.ComponentsDir.FullName, Components.Components.CUDNN.Folder, Components.Components.CUDNN.SubFolder);

                    // Both directories must exist before any file check runs.
                    if (!Directory.Exists(cudaPath) || !Directory.Exists(cudnnPath))
                    {
                        Log.Video.Warn($"CUDA components not found. CUDA path: {cudaPath}, CUDNN path: {cudnnPath}");
                        return false;
                    }

                    // Check if CUDA DLLs exist
                    if (Components.Components.CUDA.FilesToLoad != null)
                    {
                        foreach (var file in Components.Components.CUDA.FilesToLoad)
                        {
                            if (!File.Exists(Path.Combine(cudaPath, file)))
                            {
                                Log.Video.Warn($"CUDA component file not found: {Path.Combine(cudaPath, file)}");
                                return false;
                            }
                        }
                    }

                    if (Components.Components.CUDNN.FilesToLoad != null)
                    {
                        foreach (var file in Components.Components.CUDNN.FilesToLoad)
                        {
                            if (!File.Exists(Path.Combine(cudnnPath, file)))
                            {
                                Log.Video.Warn($"CUDNN component file not found: {Path.Combine(cudnnPath, file)}");
                                return false;
                            }
                        }
                    }

                    return true;

                // TensorRT needs the full CUDA check to pass; only then is the TensorRT directory
                // checked for presence.
                case ExecutionProviderEnum.TensorRT:
                    // TensorRT requires CUDA
                    if (!AreComponentsAvailable(ExecutionProviderEnum.CUDA))
                    {
                        return false;
                    }

                    var trtPath = Path.Combine(_applicationPaths.ComponentsDir.FullName, Components.Components.TensorRT.Folder, Components.Components.TensorRT.SubFolder);
                    if (!Directory.Exists(trtPath))
                    {
                        Log.Video.Warn($"TensorRT components not found. TensorRT path: {trtPath}");
                        return false;
                    }

                    return true;

                default:
                    // An unknown provider is caught below and reported as unavailable rather than
                    // thrown.
                    throw new ArgumentOutOfRangeException(nameof(provider), provider, null);
            }
        }
        catch (Exception ex)
        {
            Log.Video.Error(ex, $"Error checking components for provider: {provider}");
            return false;
        }
    }

    private FileInfo GetCachedTensorRTModelFile(InferenceOptions inferenceOptions)
    {
        // The directory name is the MD5 of the cache key. For example, "pose|fp16|trt=X|ort=Y" and
        // "pose|trt=X|ort=Y" hash to different directories, so FP16 and FP32 engines never mix.
        var modelCacheDir = new DirectoryInfo(Path.Combine(_applicationPaths.CacheDir.FullName, "TensorRT", MD5Hash.FromString(TensorRTCacheKey(inferenceOptions.ModelDefinition, inferenceOptions.ExecutionProviderConfig.TensorRTUseFP16))));
        modelCacheDir.CreateIfNotExists();
        // Existing cache entries predate the marker and were compiled against the then-current
        // stack, so they get the current marker and are reused untouched; only entries built on
        // a different (older or newer) stack fail the check and are rebuilt.
        WriteVersionMarker(modelCacheDir);
        // Every lookup stamps the marker. This includes the deletion path, which creates the
        // directory and then removes it again.
        return new FileInfo(Path.Combine(modelCacheDir.FullName, "model.onnx"));
    }

    /// <summary>
    /// The TensorRT engine cache key: the model detail name, the FP16 flag and the TensorRT and
    /// ONNX Runtime versions, so an engine compiled by one stack is never reused by another.
    /// </summary>
    internal static string TensorRTCacheKey(IOnnxModelDefinition model, bool useFp16)
        => TensorRTCacheKey(model, useFp16, "NVIDIA_TENSORRT_10.9.0.34", OrtUtils.OnnxRuntimeVersion);

    /// <summary>
    /// Seam for the cache-key contract tests, which must model "a different stack" without
    /// mutating the real installed TensorRT. Production reaches this overload only through the
    /// single-arg form above, so the current stack is still evaluated at the call site and no
    /// caller outside the tests can point a key at a foreign stack.
    /// </summary>
    internal static string TensorRTCacheKey(IOnnxModelDefinition model, bool useFp16, string tensorRtVersion, string onnxRuntimeVersion)
    {
        // The key starts with the model name, then optional "|fp16", then "|trt=…|ort=…". A change
        // in any part changes the hash and therefore the directory.
        var key = new StringBuilder(model.ModelDetailName);
        if (useFp16)
        {
            key.Append("|fp16");
        }
        key.Append("|trt=").Append(tensorRtVersion);
        key.Append("|ort=").Append(onnxRuntimeVersion);
        return key.ToString();
    }

    /// <summary>The TensorRT and ONNX Runtime versions that engines are currently compiled against.</summary>
    internal static string CurrentVersionMarker
        => "trt=NVIDIA_TENSORRT_10.9.0.34|ort=" + OrtUtils.OnnxRuntimeVersion;

    /// <summary>
    /// Records the stack the engines in this directory were compiled against. A mismatch
    /// against <see cref="CurrentVersionMarker"/> is the cache-eviction signal; it must not
    /// fail model load, so IO errors are logged and swallowed.
    /// </summary>
    public static void WriteVersionMarker(DirectoryInfo cacheModelDir)
    {
        try
        {
            var marker = Path.Combine(cacheModelDir.FullName, VersionMarkerFileName);
            // Rewrites only on mismatch, so a matching marker costs one read and no write.
            if (!File.Exists(marker) || File.ReadAllText(marker) != CurrentVersionMarker)
            {
                File.WriteAllText(marker, CurrentVersionMarker);
            }
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, $"Failed to write TensorRT cache version marker in {cacheModelDir.FullName}");
        }
    }

    /// <summary>
    /// Sweeps per-(model, fp16) cache dirs whose version marker is absent or does not match
    /// the current stack — the exhaustive catch for foreign/unknown-stack engines that the
    /// per-model-read eviction never touches because nothing keys on the broken blob again.
    /// Called once at startup; missing TensorRT dir is a no-op, per-dir failures are swallowed.
    /// </summary>
    public static void SweepStaleEngineCaches(IApplicationPaths applicationPaths)
    {
        SweepStaleEngineCacheDirs(new DirectoryInfo(Path.Combine(applicationPaths.CacheDir.FullName, "TensorRT")), CurrentVersionMarker);
    }

    internal static void SweepStaleEngineCacheDirs(DirectoryInfo cacheRoot, string currentMarker)
    {
        if (!cacheRoot.Exists)
        {
            return;
        }

        foreach (var dir in cacheRoot.EnumerateDirectories())
        {
            try
            {
                var marker = Path.Combine(dir.FullName, VersionMarkerFileName);
                // Only an exact marker match survives the sweep. Directories with a missing or
                // different marker, including unreadable ones, are deleted. One failure does not
                // stop the rest of the sweep.
                if (File.Exists(marker) && File.ReadAllText(marker) == currentMarker)
                {
                    continue;
                }
                dir.Delete(true);
                Log.Video.Info($"Removed stale TensorRT engine cache: {dir.FullName}");
            }
            catch (Exception ex)
            {
                Log.Video.Warn(ex, $"Failed to remove stale TensorRT engine cache: {dir.FullName}");
            }
        }
    }

    /// <summary>
    /// Resolves a model path that may be relative by first checking the
    /// current working directory, then falling back to the app base directory.
    /// This avoids FileNotFoundException when models are deployed alongside
    /// the application but executed from a different working directory.
    /// </summary>
    private static FileInfo ResolveModelPath(FileInfo modelFileInfo)
    {
        // An existing path is returned as is, without checking the base directory.
        if (modelFileInfo.Exists)
            return modelFileInfo;

        var raw = modelFileInfo.ToString();
        if (!Path.IsPathRooted(raw))
        {
            // Only relative paths are retried against the app base directory.
            var baseCandidate = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, raw));
            if (baseCandidate.Exists)
            {
                Log.Model.Debug($"Resolved model path relative to app base directory: {baseCandidate.FullName}");
                return baseCandidate;
            }
        }

        // If neither location has the file, the original is returned unchanged and the later load
        // reports it as missing.
        return modelFileInfo;
    }

    private int CheckGpu()
    {
        var bestDevice = GpuProviderFactory.GetBestGpuDevice();
        // No GPU is an error only when CPU fallback is off. Otherwise a negative index is
        // returned. DirectML treats that as CPU-only; CUDA and TensorRT continue to their
        // component checks.
        if (bestDevice < 0 && !_fallbackToCpu)
        {
            throw new GpuNotSupportedException("No supported GPU found");
        }

        return bestDevice;
    }
}
