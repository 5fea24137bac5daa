/*
 * Keeps an observable list of FlyCapture2 cameras, keyed by serial number, and builds video
 * sources for them. The constructor creates a standard and a GigE context and registers native bus
 * arrival and removal callbacks on the standard one. It then fills the list on the thread pool,
 * and later callbacks add or remove single entries. Creating or updating a source resolves the
 * serial to a GUID, connects, reads the camera info and disconnects again on that same context.
 * Dispose unregisters the callbacks before the context handles are released.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using DynamicData;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Video.PointGrey.Error;
using MelraLin.Video.PointGrey.Interop;
using static MelraLin.Video.PointGrey.Interop.FlyCapture2_C;
using MotionCatalyst.Logging;

namespace MelraLin.Video.PointGrey;

public sealed unsafe class HardwareSystemConnectivityServiceVideoPointGrey : IDisposable, IHardwareSystemConnectivityServiceVideo
{
   /// <summary>
   /// Backs Devices; it is written both by InitializeCameraList on the thread pool and by the two
   /// bus callbacks.
   /// </summary>
   private readonly SourceList<VideoSourceIdentifier> _devices = new();
   private readonly HardwareSystemInitializerVideoPointGrey _initializer;
   /// <summary>
   /// Receives the native registration handle; it stays zero when registration never ran, and
   /// Dispose checks for that before unregistering.
   /// </summary>
   private readonly nint _pArrivalCallbackHandle;
   
   private readonly PointGreyContextHandle _pContext;
   private readonly nint _pRemovalCallbackHandle;
   /// <summary>
   /// Held in fields so the delegates stay reachable while native code holds function pointers to
   /// them; a collected delegate would leave the library calling a freed thunk.
   /// </summary>
   private readonly fc2BusEventCallback _busCameraArrival;
   private readonly fc2BusEventCallback _busCameraRemoval;
   
   
   private bool _disposed;
   
   private readonly PointGreyGigEContextHandle _pContextGige;

   public HardwareSystemConnectivityServiceVideoPointGrey(HardwareSystemInitializerVideoPointGrey initializer)
   {
      _initializer = initializer;

      // On failure the constructor returns with null contexts, no callbacks and an empty list, and
      // Dispose copes with that through its null checks.
      if (!_initializer.Initialize())
      {
         Log.Video.Warn($"Initializer failed, unable to proceed");
         return;
      }

      try
      {
         _pContext = new PointGreyContextHandle();
         _pContextGige = new PointGreyGigEContextHandle();

         _busCameraArrival = HandleCameraAdded;
         _busCameraRemoval = HandleCameraRemoved;
         // A readonly field may be passed by ref only inside a constructor, which is why both
         // callback handles are filled in here.
         PointGreyError.ThrowExceptionForError(
            FlyCapture2_C.fc2RegisterCallback(_pContext, _busCameraArrival, fc2BusCallbackType.FC2_ARRIVAL, null, ref _pArrivalCallbackHandle));

         PointGreyError.ThrowExceptionForError(
            FlyCapture2_C.fc2RegisterCallback(_pContext, _busCameraRemoval, fc2BusCallbackType.FC2_REMOVAL, null, ref _pRemovalCallbackHandle));


         // Camera discovery can take a few seconds when a camera is offline.
         // Run it on the ThreadPool so the constructor returns quickly during DI initialization.
         _ = Task.Run(InitializeCameraList).ForgetAsync();
      }
      catch (Exception e)
      {
         // A failure while creating contexts or registering callbacks leaves the instance partly
         // set up instead of throwing out of the constructor.
         Log.Video.Error(e, "");
      }
   }

   private void InitializeCameraList()
   {
      try
      {
         // EditDiff makes the list equal the enumerated set, raising adds and removes only for the
         // difference; a failed enumeration supplies only the serials read before the failure.
         _devices.EditDiff(FindCameras());
      }
      catch (Exception e)
      {
         Log.Video.Error(e);
      }
   }

   /// <summary>
   /// The finalizer path only marks the instance disposed; the context SafeHandles have their own
   /// finalization.
   /// </summary>
   ~HardwareSystemConnectivityServiceVideoPointGrey() => Dispose(false);


   public IObservableList<VideoSourceIdentifier> Devices => _devices;
   public VideoSourceTypeEnum[] Types => [VideoSourceTypeEnum.PointGrey];


   public VideoSourceAddress? TryGetAddress(VideoSourceIdentifier identifier)
   {
      // Always returns null, so no address is resolved for these sources.
      return default;
   }

   public Task UpdateVideoSourceAsync(VideoSource vs, bool deepUpdate)
   {
      if (vs is not VideoSourcePointGrey videoSourcePointGrey)
      {
         throw new ArgumentException("Videosource is not of type VideoSourcePointGrey");
      }

      // Sources stamped below version 1 get one forced deep update: version 0 with deepUpdate
      // false still gets defaults and becomes 1, so the next shallow call only refreshes
      // transforms.
      if (videoSourcePointGrey.SettingsPointGrey.DeepUpdateVersion < 1)
      {
         deepUpdate = true;
         videoSourcePointGrey.SettingsPointGrey.DeepUpdateVersion = 1;
      }

      if (!deepUpdate)
      {
         vs.UpdateProcessingTransforms();
         return Task.CompletedTask;
      }


      // GetSerial throws FormatException for a non-numeric identifier, and a failed model lookup
      // hands an empty model name to the defaults.
      var serial = GetSerial(new(videoSourcePointGrey.Identifier, videoSourcePointGrey.Type));
      var modelName = GetModelNameForCamera(serial);
      VideoSourceDefaults.ApplyDefaultFiltersForRawBayerCamera(videoSourcePointGrey, modelName);

      vs.UpdateProcessingTransforms();
      return Task.CompletedTask;
   }


   /// <summary>
   /// Connects only long enough to read the camera info and disconnects in finally even if the read
   /// fails; any failure is logged and yields an empty string.
   /// </summary>
   private string GetModelNameForCamera(uint cameraSerial)
   {
      try
      {
         fc2PGRGuid guid = new();
         PointGreyError.ThrowExceptionForError(FlyCapture2_C.fc2GetCameraFromSerialNumber(_pContext, cameraSerial, &guid));
         try
         {
            PointGreyError.ThrowExceptionForError(FlyCapture2_C.fc2Connect(_pContext, &guid));

            fc2CameraInfo cameraInfo = new();
            PointGreyError.ThrowExceptionForError(FlyCapture2_C.fc2GetCameraInfo(_pContext, &cameraInfo));

            return Marshal.PtrToStringAnsi((nint)cameraInfo.modelName)!;
         }
         finally
         {
            FlyCapture2_C.fc2Disconnect(_pContext);
         }
      }
      catch (Exception ex)
      {
         Log.Video.Warn(ex, "Failed to get model name for camera");
      }

      return string.Empty;
   }

   public VideoSource? CreateVideoSource(VideoSourceIdentifier identifier)
   {
      if (identifier.Type != VideoSourceTypeEnum.PointGrey)
      {
         return default;
      }

      // Invariant-culture uint parse: "12345" gives 12345, while "-1" or "cam1" fail and return
      // null without touching the hardware.
      if (!uint.TryParse(identifier.Identifier, NumberStyles.Integer, CultureInfo.InvariantCulture, out var serialNumber))
      {
         return default;
      }

      return CreateVideoSource(serialNumber, identifier);
   }

   private VideoSourcePointGrey? CreateVideoSource(uint cameraSerial, VideoSourceIdentifier identifier)
   {
      try
      {
         fc2PGRGuid guid = new();
         PointGreyError.ThrowExceptionForError(FlyCapture2_C.fc2GetCameraFromSerialNumber(_pContext, cameraSerial, &guid));

         try
         {
            PointGreyError.ThrowExceptionForError(FlyCapture2_C.fc2Connect(_pContext, &guid));

            fc2CameraInfo pcameraInfo = new();
            PointGreyError.ThrowExceptionForError(FlyCapture2_C.fc2GetCameraInfo(_pContext, &pcameraInfo));

            var modelName = Marshal.PtrToStringAnsi((nint)pcameraInfo.modelName);

            // The display name is the vendor and model strings joined by one space.
            var videoSource = new VideoSourcePointGrey(identifier, Marshal.PtrToStringAnsi((nint)pcameraInfo.vendorName) + " " + modelName);
            
            // Default to 2px top crop
            videoSource.SettingsCommon.CropTop = 2;
            
            return videoSource;
         }
         finally
         {
            FlyCapture2_C.fc2Disconnect(_pContext);
         }
      }
      catch (Exception ex)
      {
         Log.Video.Warn(ex, "Failed");
      }

      return default;
   }

   private List<VideoSourceIdentifier> FindCameras()
   {
      List<VideoSourceIdentifier> ret = new();

      // Returns an empty list without calling the native library when initialization does not
      // succeed.
      if (!_initializer.Initialize())
      {
         return ret;
      }

      try
      {
         uint numCameras = 0;
         PointGreyError.ThrowExceptionForError(FlyCapture2_C.fc2GetNumOfCameras(_pContext, &numCameras));

         // Serials are read for indices 0 to count-1; if one read throws, the loop stops and the
         // serials gathered so far are returned.
         for (uint i = 0; i < numCameras; i++)
         {
            uint serial = 0;
            PointGreyError.ThrowExceptionForError(FlyCapture2_C.fc2GetCameraSerialNumberFromIndex(_pContext, i, &serial));

            ret.Add(ToIdentifier(serial));
         }
      }
      catch (Exception ex)
      {
         Log.Video.Error(ex, "Cameras enumeration failed");
      }

      return ret;
   }

   private VideoSourceIdentifier ToIdentifier(uint cameraSerial)
   {
      // Invariant formatting mirrors the invariant parsing elsewhere, so a serial round-trips
      // through the identifier unchanged.
      return new(cameraSerial.ToString(CultureInfo.InvariantCulture), VideoSourceTypeEnum.PointGrey);
   }

   private uint GetSerial(VideoSourceIdentifier identifier)
   {
      return uint.Parse(identifier.Identifier, CultureInfo.InvariantCulture);
   }

   private void HandleCameraAdded(void* pParameter, uint serialNumber)
   {
      Log.Video.Debug($"Camera {serialNumber} connected");
      // Add does not check for an existing entry, so an arrival for a serial already in the list
      // adds a second entry.
      _devices.Edit(list => list.Add(ToIdentifier(serialNumber)));
   }


   private void HandleCameraRemoved(void* pParameter, uint serialNumber)
   {
      Log.Video.Debug($"Camera {serialNumber} disconnected");
      // Removal relies on VideoSourceIdentifier equality to match the entry ToIdentifier built for
      // the same serial; an unknown serial leaves the list unchanged.
      _devices.Edit(list => list.Remove(ToIdentifier(serialNumber)));
   }

   public void Dispose()
   {
      Dispose(true);
      GC.SuppressFinalize(this);
   }

   private void Dispose(bool isDisposing)
   {
      try
      {
         // Repeated calls return at once, and the finally block sets the flag even when a step
         // below throws, so cleanup never runs twice.
         if (_disposed)
            return;
         _disposed = true;

         if (!isDisposing)
            return;

         _devices.Dispose();

         // Callbacks are unregistered while the context is still valid, before the handles are
         // disposed below; a context that was never created is skipped.
         if (_pContext is { IsInvalid: false })
         {
            if (_pArrivalCallbackHandle != nint.Zero)
               FlyCapture2_C.fc2UnregisterCallback(_pContext, _pArrivalCallbackHandle);
            if (_pRemovalCallbackHandle != nint.Zero)
               FlyCapture2_C.fc2UnregisterCallback(_pContext, _pRemovalCallbackHandle);
         }

         _pContext?.Dispose();
         _pContextGige?.Dispose();
      }
      finally
      {
         _disposed = true;
      }
   }
}
