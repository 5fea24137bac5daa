#pragma warning disable CA1001 // BufferPoolBase provides the disposal lifecycle.
#pragma warning disable CA1031 // The Spinnaker SDK reports many backend-specific failures.
#pragma warning disable CA1721 // The SDK property name must be preserved when matching camera metadata.
#pragma warning disable CA2201 // Spinnaker exception types are internal to the camera streaming pipeline.

// Uses SetUserBuffers() with dynamically allocated native memory for true zero-copy

using System;
using System.Collections.Generic;
using System.Threading;
using MelraLin.Collect.Core;
using MelraLin.Utils.Rx;
using MelraLin.Video.Common;
using MelraLin.Video.Common.Buffering;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Utilities;
using MotionCatalyst.Logging;
using SpinnakerNET;
using SpinnakerNET.GenApi;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using IVideoFrame = MelraLin.Video.Core.IVideoFrame;

namespace MelraLin.Video.Spinnaker;

/// <summary>
/// Spinnaker buffer pool that uses true zero-copy with SetUserBuffers()
/// Pre-allocates native memory buffers and provides them to Spinnaker SDK
/// Tracks buffer lifecycle through Spinnaker's NativeImage tracking
/// </summary>
public sealed class SpinnakerZeroCopyBufferPool : VideoBufferPoolBase
{
   /// <remarks>
   /// Accessed under <see cref="RetainedBufferManagersLock"/>. Lock bodies are confined to list and
   /// byte counter updates and must never display UI, block or invoke Spinnaker APIs.
   /// </remarks>
   private static readonly Lock RetainedBufferManagersLock = new();
   private static readonly List<BufferStateManager> RetainedBufferManagers = [];

   /// <remarks>
   /// Accessed under <see cref="RetainedBufferManagersLock"/>.
   /// </remarks>
   private static ulong _retainedBytes;

   internal static ulong RetainedBytes
   {
      get
      {
         using var retentionLock = RetainedBufferManagersLock.EnterScope();
         return _retainedBytes;
      }
   }

   /// <summary>
   /// Whether bypassed buffers have reached the process-wide zero-copy budget. A capture writes
   /// one downstream buffer per received frame, so once this is set new captures cannot succeed
   /// and callers should fall back to copy buffering instead of retrying zero-copy.
   /// </summary>
   public static bool ZeroCopyExhaustedByRetention
   {
      // The 2 GiB budget is the same limit that RetainTrackedBuffers uses when it logs that the
      // budget has been reached.
      get
      {
         const ulong retentionBudgetBytes = 2UL * 1024 * 1024 * 1024;
         using var retentionLock = RetainedBufferManagersLock.EnterScope();
         return _retainedBytes >= retentionBudgetBytes;
      }
   }

   // Instance lock for camera-specific state
   private readonly object _cameraLock = new();
   private readonly Lock _retentionGate = new();

   // Buffer state management (replaces ZeroCopyPool)
   private readonly BufferStateManager _bufferStateManager = new();

   private ulong _bufferSizeBytes;
   private bool _transportTeardownUnproven;
   private readonly SpinnakerBufferStatistics _cachedStatistics = new();
   private IManagedCamera? _activeCamera;
   private ImageMediaType? _currentMediaType;
   private bool _isConfiguredForCamera;
   private bool _bufferStateManagerRetained;
   private ulong _retainedByteCount;
   private int _retainedBufferCount;
   private bool _disposeDeferredByRetention;
   private bool _bufferOwnershipReturned;
   private DateTime _nextDiagnosticTime = DateTime.UtcNow.AddSeconds(30);
   private DateTime _nextBufferTraceTime = DateTime.UtcNow.AddSeconds(5);
   internal bool TransportTeardownUnproven => _transportTeardownUnproven;

   // Current buffer allocation for GetSpinnakerStatistics()
   private BufferAllocation? _currentAllocation;

   private readonly ConstantSizeStrategy _sizeStrategy;
   private long _frameCount;
   private readonly INativeBufferAllocator _bufferAllocator;

   // Buffer count requested for the brief SDK-managed acquisition that precedes user buffer setup.
   internal const long BriefAcquisitionBufferCount = 10;

   public SpinnakerZeroCopyBufferPool(
      INativeImageAllocator nativeImageAllocator,
      string name,
      ISchedulers schedulers,
      INativeBufferAllocator? bufferAllocator = null)
      : base(nativeImageAllocator, name, schedulers)
   {
      _bufferAllocator = bufferAllocator ?? new AllocatorNativeMemory(32);
      Log.Video.Trace($"Created SpinnakerZeroCopyBufferPool: {name}");
      _sizeStrategy = new(Queue);
   }

   protected override MelraLin.Video.Core.FrameHandlingResultEnum HandleNewFrame(
      Ref<IVideoFrame> videoFrameRef,
      bool canDelayCopy = false)
   {
      using (videoFrameRef)
      {
         base.CheckDisposed();

         var frameNum = ++_frameCount;

         // Enqueueing, trimming and the diagnostics all run under the queue lock. Sinks are fed
         // outside it because they may do slower work.
         lock (Queue)
         {
            var result = Queue.Enqueue(videoFrameRef.Share());
            // Any result other than None means the frame was not taken into the queue, so it is
            // not forwarded to the sinks either.
            if (result != FrameHandlingResultEnum.None)
            {
               return result;
            }

            _sizeStrategy.ReleaseOld();

            var now = DateTime.UtcNow;
            if (_isConfiguredForCamera && now >= _nextDiagnosticTime)
            {
               _nextDiagnosticTime = now.AddSeconds(30);

               var stats = _bufferStateManager.GetStatistics();
               if (_bufferStateManager.IsBufferPressureHigh())
               {
                  Log.Video.Warn($"Low available buffers for SDK: {stats.AvailableBuffers}/{stats.TotalBuffers}");
               }

               Log.Video.Trace($"Frame processing status - Frames: {frameNum}, Queue: {Queue.Count}/{_sizeStrategy.Size}, Buffers: {stats.ActiveBuffers}/{stats.TotalBuffers}");
            }
         }

         SendFrameToSinks(videoFrameRef.Share(), true);
      }

      return FrameHandlingResultEnum.None;
   }

   public bool ConfigureForCamera(
      IManagedCamera camera,
      uint bufferCount,
      SpinnakerBufferConfiguration bufferConfig)
   {
      ArgumentNullException.ThrowIfNull(camera);
      ArgumentNullException.ThrowIfNull(bufferConfig);

      if (bufferCount == 0)
      {
         Log.Video.Error("Cannot configure with zero buffer count");
         return false;
      }

      var newMediaType = bufferConfig.MediaType;

      // Validate image dimensions
      if (newMediaType.Size.Width <= 0 || newMediaType.Size.Height <= 0)
      {
         Log.Video.Error($"Invalid image dimensions: {newMediaType.Size.Width}x{newMediaType.Size.Height}");
         return false;
      }

      lock (_cameraLock)
      {
         if (_bufferStateManagerRetained)
         {
            Log.Video.Error("Buffer pool was retained after an unsafe teardown and cannot be reconfigured; a new pool is required");
            return false;
         }

         if (_transportTeardownUnproven)
         {
            Log.Video.Error("Buffer pool started a camera transport that was never confirmed stopped and cannot be reconfigured; a new pool is required");
            return false;
         }

         try
         {

            // Don't reconfigure if already configured for same camera and settings
            if (_isConfiguredForCamera &&
                !_bufferOwnershipReturned &&
                ReferenceEquals(_activeCamera, camera) &&
                _currentMediaType?.Equals(newMediaType) == true)
            {
               Log.Video.Trace($"Buffer pool already configured for camera {camera.DeviceModelName?.Value}");
               ForceResetBufferState();
               return true;
            }

            // Check if camera is currently streaming
            if (camera.IsStreaming())
            {
               Log.Video.Error("Cannot configure SetUserBuffers while camera is streaming");
               return false;
            }

            // Clean up any existing configuration first - fail if native buffers are still tracked
            if (!CleanupCameraConfiguration())
            {
               Log.Video.Error("Cannot replace a zero-copy configuration whose buffers are still registered with the camera");
               return false;
            }

            _activeCamera = camera;

            Log.Video.Trace($"Configuring buffer pool for camera {camera.DeviceModelName?.Value} with {bufferCount} buffers");

            // Use dynamic allocation from buffer config and ensure ring buffer can accommodate all Spinnaker buffers
            var adaptiveBufferCount = bufferConfig.Allocation.TotalBuffers;
            // Takes the larger of the caller's count and the configured total; for example, a
            // request of 20 with a configured total of 12 adds 8 ring buffers, giving 20 buffers
            // in total.
            var requiredBufferCount = Math.Max(bufferCount, bufferConfig.Allocation.TotalBuffers);
            Log.Video.Trace($"Buffer calculation - Requested: {bufferCount}, Calculated: {adaptiveBufferCount}, Using: {requiredBufferCount}");

            var allocation = new BufferAllocation
            {
               TotalBuffers = bufferConfig.Allocation.TotalBuffers,
               SdkReservedBuffers = bufferConfig.Allocation.SdkReservedBuffers,
               RingBuffers = bufferConfig.Allocation.RingBuffers,
               FrameRate = bufferConfig.Allocation.FrameRate,
               BufferDuration = bufferConfig.Allocation.BufferDuration
            };

            // If ring buffer needs to be larger than configured, proportionally increase both
            if (requiredBufferCount > allocation.TotalBuffers)
            {
               var extraBuffers = requiredBufferCount - allocation.TotalBuffers;

               // Increase total buffers to accommodate all Spinnaker needs
               allocation.TotalBuffers = requiredBufferCount;
               // Give extra buffers to ring buffer since ring buffer determines queue size
               allocation.RingBuffers += extraBuffers;

               Log.Video.Trace($"Adding {extraBuffers} extra buffers to ring buffer");
               Log.Video.Trace($"Buffer allocation - SDK={allocation.SdkReservedBuffers}, Ring={allocation.RingBuffers}");
            }
            _currentAllocation = allocation;

            // Resize queue to match ring buffer size for proper ring semantics
            _sizeStrategy.Resize(allocation.RingBuffers);
            Log.Video.Trace($"Ring buffer queue configured for {allocation.RingBuffers} frames");

            // Use reinitialization pattern to get correct buffer limits
            if (!ConfigureSpinnakerCameraWithReinit(camera, allocation, bufferConfig))
            {
               Log.Video.Error("Failed to configure Spinnaker camera with reinitialization approach");
               _ = CleanupCameraConfiguration();
               return false;
            }

            // Store the ACTUAL camera we used for SetUserBuffers
            _activeCamera = camera;
            _currentMediaType = newMediaType;
            _isConfiguredForCamera = true;

            Log.Video.Trace($"Successfully configured zero-copy buffer pool: {allocation.TotalBuffers} total, {allocation.SdkReservedBuffers} SDK, {allocation.RingBuffers} ring");
            return true;
         }
         catch (Exception ex)
         {
            Log.Video.Error(ex, "Failed to configure buffer pool for camera");
            _ = CleanupCameraConfiguration();
            return false;
         }
      }
   }

   /// <summary>
   /// Allocates the buffers that SetUserBuffers registers, for a processing path with no Spinnaker
   /// camera. Zero-copy frames reference these memory areas directly and hand their release back
   /// through GetBufferForImage/ReturnBuffer, so the buffers must stay under this pool's control.
   /// </summary>
   internal IReadOnlyList<nint> TrackBuffersWithoutCamera(SpinnakerBufferConfiguration bufferConfig)
   {
      ArgumentNullException.ThrowIfNull(bufferConfig);

      lock (_cameraLock)
      {
         var allocation = bufferConfig.Allocation;
         _currentAllocation = allocation;
         _sizeStrategy.Resize(allocation.RingBuffers);

         _bufferStateManager.Clear();
         // No camera is involved here, so the buffers are tracked without any ownership handover,
         // and cleanup simply clears them.
         _bufferStateManager.Initialize(AllocateBuffers(allocation.TotalBuffers, bufferConfig));
         _currentMediaType = bufferConfig.MediaType;
         _isConfiguredForCamera = true;

         return _bufferStateManager.GetAllBufferPointers();
      }
   }

   public Ref<NativeImage>? GetBufferForImage(IManagedImage spinnakerImage)
   {
      if (!_isConfiguredForCamera)
      {
         return null;
      }

      try
      {
         var imageBufferPtr = spinnakerImage.DataPtr;

         // Activate buffer from managed state
         if (_bufferStateManager.TryActivateBuffer(imageBufferPtr, out var bufferInfo) && bufferInfo != null)
         {
            var now = DateTime.UtcNow;
            if (now >= _nextBufferTraceTime)
            {
               _nextBufferTraceTime = now.AddSeconds(5);

               var stats = _bufferStateManager.GetStatistics();
               Log.Video.Trace($"Buffer activity sample - Active: {stats.ActiveBuffers}, Available: {stats.AvailableBuffers}, Total: {stats.TotalBuffers}");
            }

            return bufferInfo.NativeImage.Value.Share();
         }

         // Buffer not found - log warning
         Log.Video.Warn($"Received image from unknown buffer pointer: {imageBufferPtr:X16}");
         return null;
      }
      catch (Exception ex)
      {
         Log.Video.Error(ex, "Failed to map Spinnaker image to buffer");
         return null;
      }
   }


   public void ReturnBuffer(Ref<NativeImage> nativeImage)
   {
      if (!_isConfiguredForCamera)
      {
         return;
      }

      try
      {
         // Get buffer pointer from NativeImage
         var bufferPtr = nativeImage.Value[0].DangerousGetHandle();
         _bufferStateManager.ReturnBuffer(bufferPtr);
      }
      catch (Exception ex)
      {
         Log.Video.Error(ex, "Failed to return buffer");
      }
   }

   public SpinnakerBufferStatistics GetSpinnakerStatistics()
   {
      if (!_isConfiguredForCamera || _currentAllocation == null)
      {
         return _cachedStatistics;
      }

      var bufferStats = _bufferStateManager.GetStatistics();

      var stats = _cachedStatistics;
      stats.TotalBuffers = bufferStats.TotalBuffers;
      stats.BuffersInUse = bufferStats.ActiveBuffers;
      stats.BuffersAvailable = bufferStats.AvailableBuffers;
      // The SDK and ring figures are all derived from the same active and available counts; the
      // ring's available count is never allowed below zero.
      stats.SdkReservedBuffers = bufferStats.AvailableBuffers;  // Simplified - buffers available for SDK
      stats.SdkBuffersInUse = 0;  // No longer tracking separate pools
      stats.SdkBuffersAvailable = bufferStats.AvailableBuffers;
      stats.RingBuffers = (int)_currentAllocation.RingBuffers;
      stats.RingBuffersInUse = bufferStats.ActiveBuffers;
      stats.RingBuffersAvailable = Math.Max(0, (int)_currentAllocation.RingBuffers - bufferStats.ActiveBuffers);
      stats.BufferAllocation = _currentAllocation;

      return stats;
   }

   public Ref<NativeImage> GetEmptyImage(NativeImageDef frameSize)
   {
      return NativeImageAllocator.Alloc(frameSize).Own();
   }

   private Ref<NativeImage> AllocateWithMinSize(NativeImageDef imageDef, ulong minBufferSize)
   {
      // Try standard allocation first
      var image = NativeImageAllocator.Alloc(imageDef);

      // The standard allocation is kept only when plane 0 can hold the SDK buffer size. Otherwise
      // a buffer of exactly that minimum size is allocated.
      if (image[0].Size >= minBufferSize)
      {
         return image.Own();
      }

      // Standard allocation too small - dispose and re-allocate with correct size from start
      // Use unified line size calculation and apply alignment for SDK compatibility
      image.Dispose();

      var imageSize = imageDef.Size;
      var pixelFormat = imageSize.PixelFormat;
      var width = imageSize.Size.Width;

      // Calculate line size from the pixel format
      int lineSize;
      if (pixelFormat.IsBayerFormat())
      {
         lineSize = pixelFormat.GetBayerLineSize(width);
      }
      else if (pixelFormat.IsGrayFormat())
      {
         lineSize = pixelFormat.GetGrayLineSize(width);
      }
      else
      {
         // Formats that are neither Bayer nor gray are assumed to use two bytes per pixel.
         lineSize = width * 2;
      }

      // Round the line size up to the image's alignment
      lineSize = (lineSize + imageSize.Align - 1) / imageSize.Align * imageSize.Align;

      var nativeBuffer = _bufferAllocator.Alloc(minBufferSize);

      var newImage = new NativeImage1(imageDef.MediaType, nativeBuffer, lineSize, imageSize);
      return ((NativeImage)newImage).Own();
   }

   private List<BufferInfo> AllocateBuffers(uint bufferCount, SpinnakerBufferConfiguration bufferConfig)
   {
      _bufferSizeBytes = 0;
      var buffers = new List<BufferInfo>();
      for (var i = 0; i < bufferCount; i++)
      {
         var nativeImageRef = AllocateWithMinSize(bufferConfig.NativeImageDef, minBufferSize: bufferConfig.BufferSize);
         var bufferPtr = nativeImageRef.Value[0].DangerousGetHandle();
         _bufferSizeBytes = nativeImageRef.Value[0].Size;
         var bufferInfo = new BufferInfo
         {
            Index = i,
            BufferPtr = bufferPtr,
            NativeImage = nativeImageRef  // Store for SDK tracking
         };

         buffers.Add(bufferInfo);
         Log.Video.Trace($"Allocated buffer {i}: ptr={bufferPtr:X16}");
      }

      return buffers;
   }

   /// <summary>
   /// True only when an acquisition was started and no EndAcquisition call succeeded. In that state
   /// the driver may still own the buffers, so they must never be freed.
   /// </summary>
   internal static bool TransportStopUnproven(bool acquisitionStarted, bool teardownConfirmed) =>
      acquisitionStarted && !teardownConfirmed;

   private bool ValidateBufferConfiguration(IManagedCamera camera, BufferAllocation allocation, INodeMap? streamNodeMap = null)
   {
      bool acquisitionStarted = false,
           acquisitionStopped = false;
      try
      {
         Log.Video.Trace("Starting buffer configuration validation");
         streamNodeMap ??= camera.GetTLStreamNodeMap();

         // Check and update StreamBufferCountManual if it exists
         if (streamNodeMap.GetNode<IInteger>("StreamBufferCountManual") is { } bufferCountManual && bufferCountManual.IsWritable)
         {
            var currentManualCount = bufferCountManual.Value;
            if (currentManualCount != allocation.TotalBuffers)
            {
               try
               {
                  bufferCountManual.Value = allocation.TotalBuffers;
                  Log.Video.Trace($"Set StreamBufferCountManual from {currentManualCount} to {allocation.TotalBuffers}");
               }
               catch (Exception ex) when (ex.Message.Contains("OutOfRange") || ex is SpinnakerException)
               {
                  // The node range is only exact after the brief acquisition below; when it cannot
                  // hold the configured count this early, the validation acquisition caps it
                  var max = bufferCountManual.Max;
                  var capped = Math.Min(allocation.TotalBuffers, max);
                  bufferCountManual.Value = capped;
                  Log.Video.Warn($"StreamBufferCountManual capped at {capped} (requested {allocation.TotalBuffers}, max {max})");
               }
            }
         }
         else
         {
            Log.Video.Error("StreamBufferCountManual is not writable");
            return false;
         }

         // First check if we can do a quick non-acquisition validation
         var bufferCountResult = streamNodeMap.GetNode<IInteger>("StreamBufferCountResult");
         if (bufferCountResult is not null && bufferCountResult.IsReadable)
         {
            var currentBufferCount = bufferCountResult.Value;
            Log.Video.Trace($"StreamBufferCountResult before acquisition: {currentBufferCount}");
            
            // When the reported count already covers the allocation, the method returns early and
            // no validation acquisition is started.
            if (currentBufferCount >= allocation.TotalBuffers)
            {
               Log.Video.Trace($"Buffer validation successful: {currentBufferCount} >= {allocation.TotalBuffers}");
               return true;
            }
            Log.Video.Warn($"Buffer validation issue: {currentBufferCount} < {allocation.TotalBuffers} - trying acquisition validation");
         }
         else
         {
            Log.Video.Warn("StreamBufferCountResult not readable before acquisition");
         }

         // For more accurate validation, do a brief acquisition test
         Log.Video.Trace("Starting brief acquisition for validation");
         
         // Begin acquisition temporarily
         acquisitionStarted = true;
         camera.BeginAcquisition();

         try
         {
            // While acquiring, the node range is valid and the count can be raised to the
            // configured value if it was capped earlier.
            if (bufferCountManual.IsWritable && bufferCountManual.Value < allocation.TotalBuffers)
            {
               var max = bufferCountManual.Max;
               var raiseTo = Math.Min(allocation.TotalBuffers, max);
               bufferCountManual.Value = raiseTo;
               Log.Video.Info($"Updated StreamBufferCountManual to {raiseTo} during acquisition (max={max})");
            }
            
            // Check StreamBufferCountResult during acquisition
            if (bufferCountResult is not null && bufferCountResult.IsReadable)
            {
               var actualBufferCount = bufferCountResult.Value;
               Log.Video.Trace($"StreamBufferCountResult after acquisition: {actualBufferCount}");
               
               if (actualBufferCount >= allocation.TotalBuffers)
               {
                  Log.Video.Trace($"Buffer validation successful: {actualBufferCount} >= {allocation.TotalBuffers}");
               }
               else
               {
                  // The driver may cap buffers below the node maximum, which can sit below the
                  // requested count
                  Log.Video.Warn($"SDK capped buffer count to {actualBufferCount} (requested {allocation.TotalBuffers}) — continuing with reduced buffer time");
               }
            }
            else
            {
               Log.Video.Warn("StreamBufferCountResult not readable after acquisition — continuing without validation");
            }

            // Stop the validation acquisition
            camera.EndAcquisition();
            acquisitionStopped = true;

            return true;
         }
         catch (Exception ex)
         {
            Log.Video.Error(ex, "Exception during acquisition validation");
            // Try to stop acquisition if it's still running
            try
            {
               camera.EndAcquisition();
               acquisitionStopped = true;
            }
            catch (Exception cleanupEx)
            {
               Log.Video.Warn(cleanupEx, "Failed to stop the validation acquisition");
            }
            return false;
         }
      }
      catch (Exception ex)
      {
         Log.Video.Error(ex, "Exception during buffer configuration validation");
         return false;
      }
      finally
      {
         // Runs on every exit path, including returns and exceptions. An acquisition that was
         // started without a successful EndAcquisition marks the transport unproven and retains
         // the buffers.
         if (TransportStopUnproven(acquisitionStarted, acquisitionStopped))
         {
            Log.Video.Error("Retaining zero-copy buffers because the validation acquisition could not be confirmed stopped");
            _transportTeardownUnproven = true;
            RetainTrackedBuffers();
         }
      }
   }




   /// <summary>
   /// The retained flag is read under the retention gate, and the deferral is recorded there too,
   /// so a later withdrawal of the retention can finish this disposal.
   /// </summary>
   public override void Dispose()
   {
      bool retentionDeferred;
      using (_retentionGate.EnterScope())
      {
         retentionDeferred = _bufferStateManagerRetained;
         _disposeDeferredByRetention = retentionDeferred;
      }

      if (retentionDeferred)
      {
         Log.Video.Warn("Buffer pool was retained after an unsafe teardown; skipping disposal because the SDK or an acquisition worker may still be using its buffers");
         return;
      }

      try
      {
         // Clean up camera configuration
         lock (_cameraLock)
         {
            CleanupCameraConfiguration();
         }
      }
      catch (Exception ex)
      {
         Log.Video.Error(ex, "Error during SpinnakerZeroCopyBufferPool cleanup");
      }
      base.Dispose();

      // Cleanup can retain the buffers itself, for example when the camera is still streaming; in
      // that case the state manager must outlive the pool.
      if (_bufferStateManagerRetained)
      {
         return;
      }

      try
      {
         _bufferStateManager.Dispose();
      }
      catch (Exception ex)
      {
         Log.Video.Error(ex, "Error during BufferStateManager disposal");
      }
   }

   private void ForceResetBufferState()
   {
      try
      {
         // Get current state before reset
         var statsBefore = _bufferStateManager.GetStatistics();
         Log.Video.Trace($"Force reset - Before: Active={statsBefore.ActiveBuffers}, Available={statsBefore.AvailableBuffers}");

         // Get count of active vs available after reset
         var statsAfter = _bufferStateManager.GetStatistics();
         Log.Video.Trace($"Force reset - After: Active={statsAfter.ActiveBuffers}, Available={statsAfter.AvailableBuffers}");

         if (statsAfter.ActiveBuffers == 0 && statsAfter.AvailableBuffers == statsAfter.TotalBuffers)
         {
            Log.Video.Trace("Force reset successful - all buffers now available");
         }
         else
         {
            Log.Video.Error($"Force reset failed - expected all buffers available but got Active={statsAfter.ActiveBuffers}");
         }
      }
      catch (Exception ex)
      {
         Log.Video.Error(ex, "Failed to force reset buffer state");
      }
   }


   private bool ConfigureSpinnakerCameraWithReinit(IManagedCamera camera, BufferAllocation allocation, SpinnakerBufferConfiguration bufferConfig)
   {
      try
      {
         Log.Video.Trace("Starting camera reinitialization pattern");

         // Steps 1-3: Brief acquisition to get correct SDK buffer limits
         INodeMap? streamNodeMap;
         var briefAcquisitionStarted = false;
         var briefAcquisitionStopped = false;
         
         try
         {
            Log.Video.Trace("Using auto buffers for brief acquisition");
            camera.SetBufferOwnership(BufferOwnership.SystemOwned);
            
            // Get TL stream node map
            streamNodeMap = camera.GetTLStreamNodeMap();
            
            var bufferCountManual = streamNodeMap?.GetNode<IInteger>("StreamBufferCountManual");

            // The node reports the Max from the session that last configured the stream; reusing a
            // larger count from that session can exceed this process's memory and fail to start.
            SetBriefAcquisitionBufferCount(bufferCountManual);

            // The flag is set before the start call, so a throw from BeginAcquisition still
            // triggers the stop attempt in the catch block.
            briefAcquisitionStarted = true;
            camera.BeginAcquisition();
            
            // Now query the actual buffer count with acquisition active
            Log.Video.Trace($"Acquisition started, StreamBufferCountManual.Max should now be correct");
            if (bufferCountManual?.IsReadable == true)
            {
               Log.Video.Trace($"After brief acquisition - Value: {bufferCountManual.Value}, Max: {bufferCountManual.Max}");
               if (bufferCountManual.Max >= allocation.TotalBuffers)
               {
                  Log.Video.Trace($"Buffer max ({bufferCountManual.Max}) now supports our buffer count ({allocation.TotalBuffers})");
               }
               else
               {
                  Log.Video.Warn($"Buffer max ({bufferCountManual.Max}) still below our buffer count ({allocation.TotalBuffers})");
               }
            }
            
            // Step 3: Stop acquisition
            // EndAcquisition is the only call that provably stops the stream and returns every
            // buffer queued at stop time; IsStreaming() turns false before the callback that
            // returns those buffers, so polling it cannot confirm the stop (SDK 4.3.0.189).
            camera.EndAcquisition();
            briefAcquisitionStopped = true;
            Log.Video.Trace("Stopped acquisition, switching to user buffer management");

            // Step 4: Switch to user buffer ownership
            camera.SetBufferOwnership(BufferOwnership.UserOwned);
         }
         catch (Exception ex)
         {
            Log.Video.Error(ex, "Failed during brief acquisition phase");
            // This stop is best effort. A failure here is only logged, and this path does not mark
            // the transport as unproven.
            if (TransportStopUnproven(briefAcquisitionStarted, briefAcquisitionStopped))
            {
               try
               {
                  camera.EndAcquisition();
               }
               catch (Exception cleanupEx)
               {
                  Log.Video.Warn(cleanupEx, "Failed to stop the preliminary acquisition");
               }
            }
            return false;
         }

         // Steps 5-9: Configure buffers with correct limits
         Log.Video.Trace("Configuring full buffers with correct limits");

         if (!ConfigureSpinnakerCamera(camera, allocation, bufferConfig))
         {
            Log.Video.Error("Failed to configure camera after reinitialization");
            return false;
         }

         // Step 10: Validate configuration
         if (!ValidateBufferConfiguration(camera, allocation, streamNodeMap))
         {
            Log.Video.Error("Buffer configuration validation failed");
            return false;
         }

         Log.Video.Trace("Camera reinitialization pattern completed successfully");
         return true;
      }
      catch (Exception ex)
      {
         Log.Video.Error(ex, "Failed camera reinitialization pattern");
         return false;
      }
   }

   /// <summary>
   /// Sizes the node the brief acquisition will use. When the preferred count is rejected, the
   /// nearest value inside the node's range and increment is written instead.
   /// </summary>
   internal static void SetBriefAcquisitionBufferCount(IInteger? bufferCountManual)
   {
      if (bufferCountManual is null || !bufferCountManual.IsWritable)
      {
         Log.Video.Warn("StreamBufferCountManual is not writable before the brief acquisition");
         return;
      }

      try
      {
         bufferCountManual.Value = BriefAcquisitionBufferCount;
      }
      catch (Exception containsException) when (containsException.Message.Contains("OutOfRange") || containsException is SpinnakerException)
      {
         // The node's range can reflect whatever an earlier session set, so the preferred count
         // may fall outside it.
         try
         {
            var min = bufferCountManual.Min;
            var max = bufferCountManual.Max;
            var boundedValue = Math.Clamp(BriefAcquisitionBufferCount, min, max);
            // Node values must land on its advertised increment from the minimum, so snap
            // rather than assuming the bounds alone are acceptable.
            var increment = bufferCountManual.Increment;
            if (increment > 1)
            {
               // Integer division snaps down onto the increment grid from the minimum; for
               // example, min 2, increment 4 and value 10 give 2 + 8/4*4 = 10, while value 9 gives
               // 2 + 7/4*4 = 6.
               boundedValue = min + (boundedValue - min) / increment * increment;
            }
            bufferCountManual.Value = boundedValue;
            Log.Video.Warn($"StreamBufferCountManual for the brief acquisition set to {boundedValue} " +
                  $"(min {min}, max {max}, increment {increment})");
         }
         catch (Exception ex)
         {
            // Even the minimum value is unacceptable: starting with an unknown count could make
            // the SDK allocate thousands of buffers from an unrelated previous session, so no
            // acquisition is attempted rather than risking an out of memory start.
            throw new InvalidOperationException(
               "Could not lower StreamBufferCountManual before a brief acquisition with SDK-managed " +
               "buffers. Starting with the earlier session's count could make the SDK allocate that " +
               "many buffers and run out of memory (SPINNAKER_ERR_OUT_OF_MEMORY), so the start is skipped",
               ex);
         }
      }
   }
   private bool ConfigureSpinnakerCamera(IManagedCamera camera, BufferAllocation allocation, SpinnakerBufferConfiguration bufferConfig)
   {
      try
      {
         Log.Video.Trace("Setting buffer ownership to User");
         camera.SetBufferOwnership(BufferOwnership.UserOwned);
         var bufferSize = bufferConfig.BufferSize;
         if (bufferSize == 0)
         {
            Log.Video.Error("Cannot configure with zero buffer size");
            return false;
         }

         // The old tracking is cleared before new buffers are allocated. This path is reached only
         // after cleanup succeeded, so nothing still registered is dropped here.
         _bufferStateManager.Clear();

         // Create buffers using the pre-calculated allocation size
         var buffers = AllocateBuffers(allocation.TotalBuffers, bufferConfig);
         _bufferStateManager.Initialize(buffers);

         // Get buffer pointers and set user buffers
         var bufferPointers = _bufferStateManager.GetAllBufferPointers();
         Log.Video.Trace($"Calling SetUserBuffers with {bufferPointers.Length} buffers (physical={allocation.TotalBuffers}, logical ring={allocation.RingBuffers}) of size {bufferSize}");

         // The camera receives the raw addresses, so the NativeImage references kept in the state
         // manager are what keep that memory alive for as long as it is registered.
         camera.SetUserBuffers(bufferPointers, (ulong)bufferPointers.Length, bufferSize);

         // Query the camera to see what buffer size it actually expects
         var actualBufferCount = camera.GetUserBufferCount();
         var actualBufferSize = camera.GetUserBufferSize();

         Log.Video.Trace($"SetUserBuffers configured: {actualBufferCount} buffers of {actualBufferSize} bytes each");
         return true;
      }
      catch (Exception ex)
      {
         Log.Video.Error(ex, "Failed to configure Spinnaker camera");
         return false;
      }
   }

   /// <summary>
   /// Returns false whenever the buffers are retained rather than released. Callers treat false as
   /// "the old buffers may still be registered with the camera" and refuse to replace the
   /// configuration.
   /// </summary>
   private bool CleanupCameraConfiguration()
   {
      if (_bufferStateManagerRetained)
      {
         return false;
      }

      // Once a started acquisition has not been confirmed stopped, every cleanup retains the
      // buffers instead of freeing them.
      if (_transportTeardownUnproven)
      {
         Log.Video.Error("Skipping zero-copy cleanup because the camera transport was never confirmed stopped");
         RetainTrackedBuffers();
         return false;
      }

      var cleanupConfirmed = true;
      try
      {
         if (_activeCamera != null)
         {
            try
            {
               var bufferStats = _bufferStateManager.GetStatistics();
               Log.Video.Trace($"Cleanup starting - Active={bufferStats.ActiveBuffers}, Available={bufferStats.AvailableBuffers}");

               // Ownership can only be handed back through a camera that is still valid and has
               // not already taken the buffers back.
               var cameraCanReleaseBuffers = !_bufferOwnershipReturned && _activeCamera.IsValid();
               // A camera still streaming here was never confirmed stopped; releasing its buffers
               // could let the driver keep writing into freed memory, so they are retained.
               if (cameraCanReleaseBuffers && _activeCamera.IsStreaming())
               {
                  Log.Video.Error("Retaining zero-copy buffers because the camera is still streaming during cleanup");
                  RetainTrackedBuffers();
                  cleanupConfirmed = false;
               }
               else
               {
                  // Smart queue drainage: return queued frames properly through normal disposal
                  lock (Queue)
                  {
                     // Use queue's built-in clearing which properly handles dispose callbacks
                     // This will trigger VideoFrame.Dispose() which returns actual buffers via callbacks
                     Queue.Clear();
                  }

                  // NotifyClear updates presentation items, which are observable and may therefore
                  // configure controls; keep it outside the queue lock.
                  foreach (var videoSink in Sinks ?? [])
                  {
                     videoSink.VideoPresenter?.NotifyClear();
                  }

                  bufferStats = _bufferStateManager.GetStatistics();
                  Log.Video.Trace($"After queue drain - Active={bufferStats.ActiveBuffers}, Available={bufferStats.AvailableBuffers}");

                  // If buffers are still active after queue drainage, wait briefly for async operations
                  if (bufferStats.ActiveBuffers > 0)
                  {
                     const int maxWaitMs = 100; // Short wait
                     var waitedMs = 0;
                     const int checkIntervalMs = 10;

                     while (waitedMs < maxWaitMs)
                     {
                        Thread.Sleep(checkIntervalMs);
                        waitedMs += checkIntervalMs;

                        bufferStats = _bufferStateManager.GetStatistics();
                        if (bufferStats.ActiveBuffers == 0)
                        {
                           Log.Video.Trace($"All buffers returned after {waitedMs}ms");
                           break;
                        }
                     }
                  }
                  // Restore ownership only after the SDK has returned every synchronously held
                  // native buffer. Frames that reached downstream work keep their retained
                  // NativeImage handles and release each buffer independently later.
                  if (_bufferOwnershipReturned)
                  {
                     ReleaseTrackedBuffers(bufferStats);
                  }
                  else if (cameraCanReleaseBuffers)
                  {
                     // Ownership must be returned before the buffers are released; otherwise the
                     // driver could keep writing into allocations that are about to disappear.
                     cleanupConfirmed = TryReleaseUserBuffers(
                        _activeCamera,
                        () => ReleaseTrackedBuffers(bufferStats),
                        RetainTrackedBuffers);
                  }
                  else
                  {
                     Log.Video.Warn("Releasing zero-copy buffers without the ownership handover because the camera is no longer valid");
                     ReleaseTrackedBuffers(bufferStats);
                  }
               }
            }
            catch (Exception ex)
            {
               Log.Video.Warn(ex, "Failed to clean up zero-copy camera buffers");
               RetainTrackedBuffers();
               cleanupConfirmed = false;
            }
         }
         else
         {
            // Just clean up managed state if no camera is active
            try
            {
               _bufferStateManager.Clear();
            }
            catch (ObjectDisposedException)
            {
               Log.Video.Trace("Buffer state manager was already disposed");
            }
         }

          // These fields are reset even on the retained paths, so a retained pool reports itself
          // as unconfigured and no longer maps images.
          _activeCamera = null;
          _bufferOwnershipReturned = false;
          _currentMediaType = null;
          _currentAllocation = null;
          _isConfiguredForCamera = false;

         Log.Video.Trace("Cleaned up camera configuration and disposed buffer references");
      }
      catch (Exception ex)
      {
         Log.Video.Error(ex, "Error during camera configuration cleanup");
         RetainTrackedBuffers();
         cleanupConfirmed = false;
      }

      return cleanupConfirmed;
   }

   /// <summary>
   /// Returns Spinnaker buffer ownership to the system before any buffer allocation is released.
   /// If ownership cannot be returned, the buffers are retained instead of released.
   /// </summary>
   internal static bool TryReleaseUserBuffers(
      IManagedCamera camera,
      Action releaseBuffers,
      Action retainBuffers)
   {
      ArgumentNullException.ThrowIfNull(camera);
      ArgumentNullException.ThrowIfNull(releaseBuffers);
      ArgumentNullException.ThrowIfNull(retainBuffers);

      try
      {
         camera.SetBufferOwnership(BufferOwnership.SystemOwned);
      }
      catch (Exception ex)
      {
         Log.Video.Warn(ex, "Could not return Spinnaker buffer ownership to the system; retaining user buffers");
         retainBuffers();
         return false;
      }

      releaseBuffers();
      return true;
   }

   private void ReleaseTrackedBuffers(BufferStatistics bufferStats)
   {
      // Buffers still held downstream must not be replaced with pixels from a later camera
      // configuration; each one is reclaimed when its final holder releases it.
      if (bufferStats.ActiveBuffers > 0)
      {
         Log.Video.Debug($"{bufferStats.ActiveBuffers} buffers are still held downstream; each is freed when its last holder releases it");
      }

      _bufferStateManager.Clear();
      Log.Video.Trace("Buffer state manager cleared successfully");
   }
   /// <summary>
   /// After an acquisition has been confirmed stopped, hands ownership back to the system but keeps
   /// the buffers tracked; the next cleanup then releases them without another handover.
   /// </summary>
   internal void ReturnBufferOwnershipAfterConfirmedStop()
   {
      lock (_cameraLock)
      {
         if (_bufferStateManagerRetained || _transportTeardownUnproven || _bufferOwnershipReturned || _activeCamera is null)
         {
            return;
         }

         try
         {
            if (!_activeCamera.IsValid())
            {
               return;
            }

            if (_activeCamera.IsStreaming())
            {
               Log.Video.Error("Retaining zero-copy buffers because the camera is still streaming after a confirmed stop");
               RetainTrackedBuffers();
               return;
            }

            TryReleaseUserBuffers(
               _activeCamera,
               () => _bufferOwnershipReturned = true,
               RetainTrackedBuffers);
         }
         catch (Exception ex)
         {
            Log.Video.Warn(ex, "Failed to return zero-copy buffer ownership after the acquisition stopped");
            RetainTrackedBuffers();
         }
      }
   }

   internal void RetainForProcessLifetime()
   {
      lock (_cameraLock)
      {
         RetainTrackedBuffers();
      }
   }

   /// <summary>
   /// Withdraws the retention of a pool whose acquisition worker has left the SDK after a
   /// confirmed stop, and completes a disposal that the retention deferred.
   /// </summary>
   /// <remarks>
   /// Takes the camera lock for the whole withdrawal, so no camera configuration runs meanwhile.
   /// </remarks>
   internal bool ReleaseAfterLateWorkerLeft()
   {
      // Withdraws retention only when it came from a cause other than an unconfirmed transport
      // stop; a transport that was never proven stopped keeps its buffers for the rest of the
      // process.
      bool disposeDeferred;
      int releasedBuffers;
      ulong releasedBytes, totalRetained;
      // The camera lock is taken before the retention gate, and the static lock is nested
      // innermost, matching the order used when buffers are retained.
      lock (_cameraLock)
      {
         using var retentionLock = _retentionGate.EnterScope();
         if (!_bufferStateManagerRetained || _transportTeardownUnproven)
         {
            return false;
         }

         using (RetainedBufferManagersLock.EnterScope())
         {
            RetainedBufferManagers.Remove(_bufferStateManager);
            // Subtracts no more than the current total, so the process-wide unsigned counter
            // cannot wrap below zero.
            _retainedBytes -= Math.Min(_retainedBytes, _retainedByteCount);
            totalRetained = _retainedBytes;
         }
         releasedBuffers = _retainedBufferCount;
         releasedBytes = _retainedByteCount;
         _retainedBufferCount = 0;
         _retainedByteCount = 0;
         _bufferStateManagerRetained = false;
         // Marking ownership as already returned lets the next cleanup clear the buffers directly,
         // without asking the camera to take ownership back again.
         _bufferOwnershipReturned = true;
         disposeDeferred = _disposeDeferredByRetention;
         _disposeDeferredByRetention = false;
      }

      Log.Video.Info(
         $"Released {releasedBuffers} zero-copy buffers ({releasedBytes / 1048576.0:F0} MiB) kept " +
         $"after a late camera stop, because the acquisition worker has left the SDK and its stop was " +
         $"confirmed; {totalRetained / 1048576.0:F0} MiB retained now");
      // Dispose is called only after every lock is released; it takes the retention gate and the
      // camera lock itself, and the retained flag is already cleared, so this time it runs to
      // completion.
      if (disposeDeferred)
      {
         Dispose();
      }

      return true;
   }

   /// <summary>
   /// Keeps this pool's buffers alive by listing its state manager in the process-wide retained
   /// list, so the native memory is never freed while the driver might still write into it. It runs
   /// once per retention: a second call, or a pool with no tracked buffers, returns without
   /// counting bytes twice.
   /// </summary>
   private void RetainTrackedBuffers()
   {
      const ulong retentionBudgetBytes = 2UL * 1024 * 1024 * 1024;

      int retainedCount;
      ulong retainedBytes;
      bool budgetReached;
      ulong totalRetained;
      // The instance gate is taken before the static lock, the same order used when the retention
      // is withdrawn, so both paths nest the locks consistently.
      lock (_retentionGate)
      {
         if (_bufferStateManagerRetained || _bufferStateManager.TotalBuffers == 0)
         {
            return;
         }

         retainedCount = _bufferStateManager.TotalBuffers;
         // The byte total assumes every buffer has the size recorded for the last allocated one;
         // for example, 40 buffers of 12,582,912 bytes count as 503,316,480 bytes, about 480 MiB.
         retainedBytes = (ulong)retainedCount * _bufferSizeBytes;
         // The application may not be exiting or disposing pools; without an upper bound a long
         // session repeatedly hitting the live-pool teardown paths above retains gigabytes to
         // avoid a crash, with no recovery and nothing but a log line to show for it.
         using (RetainedBufferManagersLock.EnterScope())
         {
            RetainedBufferManagers.Add(_bufferStateManager);
            _retainedBytes += retainedBytes;
            totalRetained = _retainedBytes;
            budgetReached = totalRetained >= retentionBudgetBytes;
         }
         _retainedBufferCount = retainedCount;
         _retainedByteCount = retainedBytes;
         _bufferStateManagerRetained = true;
      }

      Log.Video.Warn(
         $"Retained {retainedCount} zero-copy buffers ({retainedBytes / 1048576.0:F0} MiB) to " +
         $"prevent native use-after-free. They stay until process exit, unless a late acquisition worker " +
         $"leaves the SDK with a confirmed stop; {totalRetained / 1048576.0:F0} MiB retained so far");
      // The budget log runs outside both locks, so no logging happens while the static lock is
      // held.
      if (budgetReached)
      {
         Log.Video.Error(
            $"Retained zero-copy memory has reached {totalRetained / 1048576.0:F0} MiB, over the {retentionBudgetBytes / 1048576.0:F0} MiB budget; " +
            $"further captures will use copy buffering until retained memory is released or the application restarts");
      }
   }
}
