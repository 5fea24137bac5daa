/*
 * Sets up a source-filter graph scope that plays back a video file, with a pool of copying video
 * buffers and a sample-grabber renderer scope tied to it. The constructor gives the file to the
 * base class as a DirectShow video source. It then builds one native image allocator, sizes the
 * pool to five buffers and wraps the pool in an owning reference. Dispose releases the grabber
 * first, then the pool, then the base scope, and it runs only once.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Rx;
using MelraLin.Video.Common.Buffering;
using MelraLin.Video.DirectShow.Graph.SourceFilter;
using MelraLin.Video.DirectShow.VideoRenderers;
using MelraLin.Video.FFmpeg;
using TelnoRen.Utilities.Ref;
using DynamicData;
using System.Threading.Tasks;

namespace MelraLin.Video.DirectShow.Graph.Playback;

public sealed class DSGraphPlaybackFileCreateScope : DSGraphSourceFilterCreateScope
{
    public DSGraphPlaybackFileCreateScope(TaskFactory taskFactory, IDSGraphSettings dsGraphSettings, FileInfo file, ISchedulers schedulers) : base(taskFactory, new VideoSourceDirectShow(file), dsGraphSettings)
    {
        ArgumentNullException.ThrowIfNull(taskFactory);
        ArgumentNullException.ThrowIfNull(dsGraphSettings);

        // This single allocator instance is passed in both allocator positions of the pool below.
        FFNativeImageAllocator sharedNativeIImageAllocator = new FFNativeImageAllocator(null);

        VideoBufferPoolCopyingConstSize videoBufferPool = new VideoBufferPoolCopyingConstSize(sharedNativeIImageAllocator, sharedNativeIImageAllocator, null, schedulers);
        videoBufferPool.Resize(5);

        VideoBufferPool = Ref.Own<IVideoBufferPool>(videoBufferPool);

        // The grabber gets this scope plus an identifier made from the file's full path, which is
        // always tagged as Mp4 here.
        SampleGrabber = new DSVideoRendererSampleGrabberCustomCreateScope(this, new VideoSourceIdentifier(file.FullName, DomainModel.Video.VideoSourceTypeEnum.Mp4));
    }


    public DSVideoRendererSampleGrabberCustomCreateScope SampleGrabber { get; }
    public Ref<IVideoBufferPool> VideoBufferPool { get; }


    bool _isDisposed;
    public override void Dispose()
    {
        if(_isDisposed)
            return;

        try
        {
            SampleGrabber.Dispose();
            VideoBufferPool.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }
}
