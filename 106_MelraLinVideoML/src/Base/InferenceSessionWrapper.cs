/*
 * Wraps an ONNX Runtime inference session so that runs are serialized behind a semaphore, refused
 * once the wrapper is disposed or its invalidation token fires, and mapped from raw runtime errors
 * into typed failures. Run takes the lock, checks both states, then hands off to RunCore, which
 * calls the session either directly or through an IO binding. RunCore sorts runtime failures by
 * their message text. Run catches the two private exception types RunCore produces, releases the
 * lock early, asks the model to reset the DirectML context or the TensorRT session, and rethrows
 * an InferenceException that carries the original runtime exception.
 */
using System;

using System.Collections.Generic;

using System.Linq;

using System.Threading;

using MotionCatalyst.Logging;

using Microsoft.ML.OnnxRuntime;

using TelnoRen.Utilities.Ref;



namespace MelraLin.Video.ML.Base;



public sealed partial class InferenceSessionWrapper : IInferenceSessionWrapper, IDisposable {

    private readonly InferenceOptions _inferenceOptions;

    /// <summary>
    /// The session is read through Value at each use, including InputNames and OutputNames, rather
    /// than being cached in a field here.
    /// </summary>
    private readonly Ref<InferenceSession>          _inferenceSession;



    /// <summary>
    /// When true, the wrapper uses the one process-wide semaphore shared by every wrapper built
    /// with this flag, instead of a semaphore for its own session, so their runs never overlap.
    /// </summary>
    private readonly bool _requiresGlobalLock;



    /// <summary>
    /// Volatile because Run and IsInvalidated read it without holding any lock.
    /// </summary>
    private volatile bool _disposed;



    /// <summary>
    /// A token passed in lets other code invalidate this wrapper without disposing it; when none is
    /// passed, a private token is created, reachable only through InvalidationToken.
    /// </summary>
    private readonly SessionInvalidationToken _invalidationToken;



    public InferenceSessionWrapper(InferenceOptions inferenceOptions, Ref<InferenceSession> inferenceSession,

                                   bool requiresGlobalLock = false,

                                   SessionInvalidationToken? invalidationToken = null) {

        _inferenceOptions     = inferenceOptions;

        _inferenceSession     = inferenceSession;

        _requiresGlobalLock   = requiresGlobalLock;

        _invalidationToken    = invalidationToken ?? new SessionInvalidationToken();

    }



    internal SessionInvalidationToken InvalidationToken => _invalidationToken;



    /// <summary>

    /// True once <see cref="Dispose"/> has been requested or the invalidation

    /// token has signalled that the underlying native session is no longer

    /// safe to use.

    /// </summary>

    public bool IsInvalidated => _disposed || _invalidationToken.IsInvalidated;



    public IReadOnlyList<string> InputNames => _inferenceSession.Value.InputNames;

    public IReadOnlyList<string> OutputNames => _inferenceSession.Value.OutputNames;



    public void Run(RunOptions runOptions, IReadOnlyCollection<string> inputNames,

                    IReadOnlyCollection<OrtValue> inputValues, IReadOnlyCollection<string> outputNames,

                    IReadOnlyCollection<OrtValue> outputValues, OnnxRuntimeModel onnxRuntimeModel) {

        // Wait has no timeout or cancellation, so the caller blocks until any run in flight on the
        // same semaphore finishes.
        SemaphoreSlim inferenceSessionLock = GetInferenceSessionLock();

        inferenceSessionLock.Wait();



        // Tracks whether finally still owns the release; both recovery catches release early and
        // clear it, so each path releases the semaphore exactly once.
        bool releaseOnExit = true;

        try {

            // Checked after the lock is acquired, so a dispose that happened while this call was
            // waiting is still seen.
            ObjectDisposedException.ThrowIf(_disposed, this);



            // The session may have been invalidated through the token without

            // this wrapper being disposed.

            if (_invalidationToken.IsInvalidated) {

                throw new InferenceSessionInvalidatedException(

                    GetType().FullName, "The underlying inference session was forcibly disposed during error recovery.");

            }



            RunCore(runOptions, inputNames, inputValues, outputNames, outputValues, onnxRuntimeModel);

        }

        catch (DmlDeviceUnresponsiveException ex) {

            // Release the lock BEFORE calling the reset so the reset does not

            // wait on it. Clearing the flag keeps `finally` from releasing it twice.

            inferenceSessionLock.Release();

            releaseOnExit = false;



            onnxRuntimeModel.ResetDirectMlContext(_inferenceOptions);

            // ex.InnerException is the original runtime exception that RunCore wrapped, so callers
            // get that rather than the private exception type.
            throw new InferenceException(ex.Message, ex.InnerException!, InferenceFailureKind.DeviceUnresponsive);

        }

        catch (TrtEngineCacheErrorException ex) {

            // Release the lock BEFORE the reset so the reset does not wait on it.

            // Clearing the flag keeps `finally` from releasing it twice.

            inferenceSessionLock.Release();

            releaseOnExit = false;



            onnxRuntimeModel.ResetTensorRTSession(_inferenceOptions);

            throw new InferenceException(ex.Message, ex.InnerException!, InferenceFailureKind.TensorRTEngine);

        }

        finally {

            if (releaseOnExit) {

                inferenceSessionLock.Release();

            }

        }

    }



    private void RunCore(RunOptions runOptions, IReadOnlyCollection<string> inputNames,

                         IReadOnlyCollection<OrtValue> inputValues, IReadOnlyCollection<string> outputNames,

                         IReadOnlyCollection<OrtValue> outputValues, OnnxRuntimeModel onnxRuntimeModel) {

        try {

            // Both paths take the same parallel name and value collections.
            if (_inferenceOptions.EnableIOBinding) {

                RunWithIOBinding(runOptions, inputNames, inputValues, outputNames, outputValues);

            }

            else {

                _inferenceSession.Value.Run(runOptions, inputNames, inputValues, outputNames, outputValues);

            }

        }

        catch (Exception ex) when (OrtUtils.IsDeviceUnresponsiveError(ex.Message)) {

            // OrtUtils matches on the message text and the filters are tried in order, so a
            // message matching several is handled as a device-unresponsive error first; exceptions
            // matching none propagate unchanged.
            Log.Model.Warn(ex, $"DirectML session became unresponsive for session {_inferenceOptions}. Attempting reset...");

            throw new DmlDeviceUnresponsiveException(

                $"DirectML session became unresponsive for session {_inferenceOptions}. " + "Attempting reset...",

                ex);

        }

        catch (Exception ex) when (OrtUtils.IsTensorRTUnsupportedGpu(ex.Message)) {

            // Delete the cached engine for this model before reporting the failure.

            onnxRuntimeModel.DeleteTensorRTCacheForModel(_inferenceOptions);



            // Unlike the other two cases, this throws InferenceException directly, so Run performs
            // no reset for it and its finally block releases the lock as usual.
            throw new InferenceException("Your GPU might not be supported by the TensorRT execution provider. Please " +

                                         "see https://support.example/motion-capture-settings",

                ex, InferenceFailureKind.TensorRTEngine);

        }

        catch (Exception ex) when (OrtUtils.IsTensorRTEngineCacheError(ex.Message)) {

            // Run() handles this by resetting the TensorRT session.

            Log.Model.Warn(ex, $"TensorRT engine failed for session {_inferenceOptions}; purging engine cache and " +

                               "invalidating session so the next start rebuilds it");



            throw new TrtEngineCacheErrorException(

                $"A stale TensorRT engine cache was cleared. Restart capture to rebuild the engine.", ex);

        }

    }



    private void RunWithIOBinding(RunOptions runOptions, IReadOnlyCollection<string> inputNames,

                                  IReadOnlyCollection<OrtValue> inputValues, IReadOnlyCollection<string> outputNames,

                                  IReadOnlyCollection<OrtValue> outputValues) {

        using OrtIoBinding inferenceSessionIoBinding = _inferenceSession.Value.CreateIoBinding();



        // Names and values are paired by position, so the third name binds the third value;
        // ElementAt throws if there are fewer values than names, and extra values are never bound.
        int inputValueIndex = 0;

        foreach (string inputName in inputNames) {

            inferenceSessionIoBinding.BindInput(inputName, inputValues.ElementAt(inputValueIndex));

            inputValueIndex++;

        }



        int outputValueIndex = 0;

        foreach (string outputName in outputNames) {

            inferenceSessionIoBinding.BindOutput(outputName, outputValues.ElementAt(outputValueIndex));

            outputValueIndex++;

        }



        // These three calls must stay in this order: inputs are synchronized before the run and
        // outputs after it.
        inferenceSessionIoBinding.SynchronizeBoundInputs();

        _inferenceSession.Value.RunWithBinding(runOptions, inferenceSessionIoBinding);

        inferenceSessionIoBinding.SynchronizeBoundOutputs();

    }



    /// <summary>
    /// Returns the same semaphore that Run waits on, so holding it from outside blocks Run for this
    /// session.
    /// </summary>
    public SemaphoreSlim GetInferenceSessionLock() {

        // Sessions that require it share one global lock.

        if (_requiresGlobalLock) {

            return InferenceSessionSynchronizer.GlobalDirectMlLock;

        }



        // Otherwise each session has its own lock.

        return InferenceSessionSynchronizer.GetSessionLock(_inferenceSession.Value);

    }



    /// <summary>
    /// Thrown by RunCore to tell Run that the DirectML device stopped responding; Run catches it
    /// and converts it into an InferenceException after resetting the DirectML context.
    /// </summary>
    private sealed class DmlDeviceUnresponsiveException : Exception {

        public DmlDeviceUnresponsiveException(string message, Exception inner) : base(message, inner) {

        }

    }



    // Raised by RunCore when a TensorRT engine fails mid-inference; Run() resets the TensorRT session.

    private sealed class TrtEngineCacheErrorException : Exception {

        public TrtEngineCacheErrorException(string message, Exception inner) : base(message, inner) {

        }

    }

}
