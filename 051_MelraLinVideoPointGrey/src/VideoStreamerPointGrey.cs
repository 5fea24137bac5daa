/*
 * Streams frames from one FlyCapture2 camera by giving the base streamer factories for an open
 * scope and an acquisition scope. Both scopes are built on a standard and a GigE context that this
 * streamer creates and owns. Buffer pools copy frames into buffers from FFNativeImageAllocator,
 * and statistics are read from the current open scope.
 */
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Rx;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Buffers;
using System.Reactive.Subjects;
using MelraLin.Video.Common.Buffering;
using MelraLin.Video.Core;
using TelnoRen.Utilities.Extensions;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.PointGrey.Error;
using static MelraLin.Video.PointGrey.Interop.FlyCapture2_C;
using Timer = System.Threading.Timer;

namespace MelraLin.Video.PointGrey;

public sealed class VideoStreamerPointGrey : VideoStreamerTypedBase<VideoSourcePointGrey, PointGreyOpenScope, PointGreyAcquisitionScope>, IVideoSourceConfigurator
{
   private readonly PointGreyContextHandle _pContext;
   private readonly PointGreyGigEContextHandle _pContextGigE;
   private readonly ISchedulers _schedulers;
   
   private bool _isDisposed;
   
   
   public VideoStreamerPointGrey(VideoSourceIdentifier videosourceIdentifier, HardwareSystemVideoPointGrey hardwareSystem, IPrecisionClockFactory clockFactory,
      IPrecisionTimerFactory timerFactory, ISchedulers schedulers) : base(videosourceIdentifier, hardwareSystem.Initializer, clockFactory, timerFactory, true)
   {
      ArgumentNullException.ThrowIfNull(hardwareSystem);
      ArgumentNullException.ThrowIfNull(clockFactory);

      _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));

      // Each streamer opens its own contexts, separate from those of the connectivity service; the
      // scopes made below borrow them, and Dispose releases them.
      _pContext = new PointGreyContextHandle();
      _pContextGigE = new PointGreyGigEContextHandle();
   }

   public override Ref<IVideoBufferPool> CreateVideoBufferPool(TimeSpan videoBufferLength)
   {
      var nativeBufferAllocator = new FFNativeImageAllocator();
      // One allocator instance fills both allocator arguments, and the pool is named after the
      // source identifier.
      return  Ref.Own<IVideoBufferPool>(new VideoBufferPoolCopyingConstSize(nativeBufferAllocator, nativeBufferAllocator, VideoSourceIdentifier.ToString()!, _schedulers));
   }

   public override void Dispose()
   {
      // The flag is set under SyncRoot so only the first caller goes on; base.Dispose runs before
      // the contexts are released, and the finally block releases them even if it throws.
      lock (SyncRoot)
      {
         if (_isDisposed)
            return;
         _isDisposed = true;
      }

      try
      {
         base.Dispose();
      }
      finally
      {
         lock (SyncRoot)
         {
            _pContextGigE.Dispose();

            _pContext.Dispose();
         }
      }
   }

   public override IVideoSourceConfigurator? GetConfig()
   {
      return this;
   }

   public override VideoStreamerStatistics? GetStatistics()
   {
      // With no open scope both rates fall back to their default value.
      return new()
      {
         FrameRate = OpenScope?.GetCurrentFrameRate() ?? default,
         MaxFrameRate = OpenScope?.GetMaxFrameRate() ?? default,
      };
   }

   protected override PointGreyAcquisitionScope CreateAcquisitionScope(PointGreyOpenScope openScope, TimeSpan bufferDuration, Ref<IVideoBufferPool> videoBufferPoolRef, VideoSourcePointGrey videoSource)
   {
      return new PointGreyAcquisitionScope(_pContext, _pContextGigE, bufferDuration, ClockFactory, videoBufferPoolRef, openScope, videoSource);
   }

   protected override PointGreyOpenScope CreateOpenScope(VideoSourcePointGrey videoSource)
   {
      return new PointGreyOpenScope(_pContext, _pContextGigE, videoSource);
   }
}
