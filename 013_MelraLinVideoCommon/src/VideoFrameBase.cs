/*
 * Holds one image reference together with its media type, media time span, processing transforms
 * and interlacing, and releases the reference when disposed. Clone and ShareImage hand the image
 * out again through Share rather than passing on this frame's own reference.
 */
using MelraLin.Video.Core;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Common;

/// <summary>This represents a video frame of an image.</summary>
public class VideoFrameBase 
    : IVideoFrame
{
    /// <summary>
    /// Throws when mediaType is null; the image reference is stored without a check and is owned by
    /// this frame until Dispose.
    /// </summary>
    protected VideoFrameBase(Ref<NativeImage> image, 
        ImageMediaType mediaType,
        TimeSpan mediaTimeStart,
        TimeSpan mediaTimeEnd,
        ImageProcessingTransforms processingTransforms,
        InterlaceOptions interlaced)
    {
        MediaType = mediaType ?? throw new ArgumentNullException(nameof(mediaType));
        MediaTimeStart = mediaTimeStart;
        MediaTimeEnd = mediaTimeEnd;
        ProcessingTransforms = processingTransforms;
        Interlaced = interlaced;
        _image = image;
    }

    public ImageProcessingTransforms ProcessingTransforms { get; }
    public NativeImage Image => _image.Value;
    public ImageMediaType MediaType { get; } 
    public TimeSpan MediaTimeStart { get; }
    public TimeSpan MediaTimeEnd { get; }
    public InterlaceOptions Interlaced { get; }

    /// <summary>
    /// Compares every member, the image through NativeImage.Equals; GetHashCode combines the same
    /// six values.
    /// </summary>
    public bool Equals(IVideoFrame other)
    {
        return 
            other is not null && 
               EqualityComparer<ImageProcessingTransforms>.Default.Equals(ProcessingTransforms,
                other.ProcessingTransforms) && 
               Image.Equals(other.Image) &&
                Equals(MediaType, other.MediaType) &&
               MediaTimeStart.Equals(other.MediaTimeStart) && 
               MediaTimeEnd.Equals(other.MediaTimeEnd) &&
               Interlaced.Equals(other.Interlaced);
    }

    public Ref<NativeImage> ShareImage() => _image.Share();

    /// <summary>
    /// Always builds a VideoFrame, takes the media type from the image rather than from MediaType,
    /// and shifts both times: start 1s, end 1.04s, offset 2s gives 3s and 3.04s.
    /// </summary>
    public IVideoFrame Clone(TimeSpan offset)
    {
        return new VideoFrame(
            _image.Share(),
            MediaTimeStart + offset, 
            MediaTimeEnd + offset,
            ProcessingTransforms, Interlaced);
    }

    public override bool Equals(object obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        // Frames of different runtime types never compare equal, even with matching members.
        return obj.GetType() == GetType() && Equals((VideoFrame)obj);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(ProcessingTransforms, Image, MediaType,
            MediaTimeStart, MediaTimeEnd, Interlaced);
    }

    public override string ToString()
    {
        return $"VideoFrame(TimeStart {MediaTimeStart}, TimeEnd {MediaTimeEnd}, {MediaType})";
    }

    /// <summary>
    /// Releases this frame's reference to the image, once.
    /// </summary>
    public void Dispose()
    {
        // The flag makes a second Dispose a no-op, so the image reference is released once.
        if (_isDisposed) return;
        _isDisposed = true;
        _image.Dispose();
    }

    bool _isDisposed;
    readonly Ref<NativeImage> _image;
}
