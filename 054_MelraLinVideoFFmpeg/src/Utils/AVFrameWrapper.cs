using System.Runtime.InteropServices;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.FFmpeg.Interop;
using TelnoRen.Utilities.Ref;
using ffmpeg = FFmpeg.AutoGen.Bindings.DllImport.ffmpeg;
using Lock = System.Threading.Lock;

namespace MelraLin.Video.FFmpeg.Utils;

public sealed unsafe partial class AVFrameWrapper : IDisposable
{
	/// <summary>
	/// The callback delegate is kept in a field and pinned with a GCHandle so native code can still
	/// invoke it. The ref count starts at 1 for the wrapper itself; Dispose removes that reference.
	/// </summary>
	public AVFrameWrapper()
	{
		_freeBuffer = FreeBuffer;
		_freeBufferHandle = GCHandle.Alloc(_freeBuffer);

		try
		{
			Interlocked.Increment(ref _refCount);
			_avFrame = ffmpeg.av_frame_alloc();
			if (_avFrame == null) { throw new FFmpegAllocationException(nameof(ffmpeg.av_frame_alloc)); }
		}
		catch
		{
			// Dispose is never reached when this constructor throws, so the handle is freed here.
			_freeBufferHandle.Free();
			throw;
		}
	}
	public AVFrameWrapper(Ref<IVideoFrame> srcFrame, AVRational? timeBase = null, bool swapUv = false)
		: this(srcFrame.Value, timeBase, swapUv)
	{
		try
		{
			// Fails before any native buffer wraps memory that has already been released.
			srcFrame.Value.Image.AssertBuffersAlive();

			_srcFrame = srcFrame;
			var image = srcFrame.Value.Image;

			// D3D11 special case: the texture is passed as a single buffer.
			if (((IMediaFrame<ImageMediaType>)srcFrame.Value).MediaType.ImageFormat.PixelFormat.IsD3DTexture())
			{
				var nb = image[0]!;
				// The D3D texture pointer is wrapped as a single buffer of size 1. It is a handle,
				// not pixel data, so the length only satisfies av_buffer_create.
				_refs[0] = ffmpeg.av_buffer_create(
					(byte*)(void*)nb, 1, _freeBuffer,
					opaque: null, ffmpeg.AV_BUFFER_FLAG_READONLY);
				// Each created buffer holds one count. FFmpeg calls FreeBuffer when that buffer's
				// last reference goes, which balances this increment.
				Interlocked.Increment(ref _refCount);
				// The frame takes its own reference, so the frame and _refs release the buffer
				// independently and it survives until both let go.
				_avFrame->buf[0] = ffmpeg.av_buffer_ref(_refs[0]);
			}
			else
			{
				for (var i = 0; i < image.Length; i++)
				{
					var nb = image[i]!;
					var bufSize = nb.Size;
					// av_buffer_create takes a size that must fit in an int, so larger planes are
					// rejected.
					if (bufSize > int.MaxValue)
					{
						throw new ArgumentOutOfRangeException(nameof(srcFrame), "Buffer plane size exceeds 2GB limit for av_buffer_create.")
							.AddData("buffer plane", i.ToString())
							.AddData(bufSize, "bufferSize");
					}
					_refs[i] = ffmpeg.av_buffer_create(
						(byte*)(void*)nb, bufSize, _freeBuffer,
						opaque: null, ffmpeg.AV_BUFFER_FLAG_READONLY);
					Interlocked.Increment(ref _refCount);
					// Each plane gets the same layout as the D3D path: one reference kept in _refs
					// and one held by the frame.
					_avFrame->buf[(uint)i] = ffmpeg.av_buffer_ref(_refs[i]);
				}
				// Only the buffer references are swapped here. Data pointers are set separately by
				// FillDataAndLineSizes.
				if (swapUv)
				{
					var temp = _avFrame->buf[1];
					_avFrame->buf[1] = _avFrame->buf[2];
					_avFrame->buf[2] = temp;
				}

			}
		}
		catch
		{
			// Dispose releases the frame and any buffers created so far, then rethrows.
			Dispose();
			throw;
		}
	}

	/// <summary>
	/// Ticks are 1/10,000,000 s. Example: pts 3000 at time base 1/30000 is 0.1 s, or 1,000,000
	/// ticks.
	/// </summary>
	private static readonly AVRational _timeSpanTimeBase = new() { num = 1, den = (int)TimeSpan.TicksPerSecond };

	public AVRational? TimeBase { get; }
	public AVFrame* AVFrame => _avFrame;

	public static void FillDataAndLineSizes(NativeImage image, ImageMediaType mediaType, ref Span<nint> data, ref Span<int> lineSize, bool swapUv = false)
	{
		var ff = mediaType.ImageFormat.PixelFormat.GetFFmpegFormat();
		FillDataAndLineSizes(image, ff, ref data, ref lineSize, mediaType.IsFlipped, swapUv);
	}
	public static void FillDataAndLineSizes(NativeImage image, AVPixelFormat pixelFormat, ref Span<nint> data, ref Span<int> lineSize, bool isFlipped, bool swapUv)
	{
		var desc = libavutil.GetPixelFormatDescMemoized(pixelFormat);
		var pixelFormatPlanes = libavutil.GetPixelFormatPlanesMemoized(pixelFormat);
		FillDataAndLineSizes(image, pixelFormat, desc, pixelFormatPlanes,
			ref data, ref lineSize, isFlipped, swapUv);

	}
	public static void FillDataAndLineSizes(
		NativeImage image,
		AVPixelFormat pixelFormat,
		AVPixFmtDescriptor desc,
		int pixelFormatPlanes,
		ref Span<nint> data,
		ref Span<int> lineSize,
		bool isFlipped,
		bool swapUv)
	{
		// Populate the output spans with the media-frame's planes/line sizes.
		// Continue to use these values in case we have to fabricate a palette plane,
		// below, for paletted formats.
		var bufferCount = 0;
		for (var i = 0; i < image.Length; i++)
		{
			var buffer = image[i];
			if (buffer is null)
			{
				break;
			}

			data[i] = (nint)buffer;
			bufferCount++;
		}
		// Line sizes are copied up to the first zero entry.
		for (sbyte i = 0; i < image.Length && image.GetLineSize(i) != 0; i++)
		{
			lineSize[i] = image.GetLineSize(i);
		}

		if (desc.IsPaletted())
		{
			if (bufferCount == pixelFormatPlanes + 1)
			{
				if (bufferCount != pixelFormatPlanes + 1)
				{
					throw new ArgumentException("Sample image does not have correct number of planes/buffers for pixel format")
						.AddData(pixelFormat, nameof(pixelFormat))
						.AddData(bufferCount, nameof(bufferCount))
						.AddData(pixelFormatPlanes, nameof(pixelFormatPlanes));
				}
			}
			else
			{
				if (bufferCount != pixelFormatPlanes)
				{
					throw new ArgumentException("Sample image does not have correct number of planes/buffers for pixel format")
						.AddData(pixelFormat, nameof(pixelFormat))
						.AddData(bufferCount, nameof(bufferCount))
						.AddData(pixelFormatPlanes, nameof(pixelFormatPlanes));
				}

				// create and populate palette
				var paletteBuffer = FFNativeImageHelper.CreatePalette(pixelFormat);
				// The palette goes in plane 1, which is where FFmpeg expects it for paletted
				// formats.
				lineSize[1] = (int)paletteBuffer.Size;
				data[1] = (nint)paletteBuffer;

			}
		}
		else
		{
			if (bufferCount != pixelFormatPlanes)
			{
				throw new ArgumentException("Sample image does not have correct number of planes/buffers for pixel format")
					.AddData(pixelFormat, nameof(pixelFormat))
					.AddData(bufferCount, nameof(bufferCount))
					.AddData(pixelFormatPlanes, nameof(pixelFormatPlanes));
			}
		}

		if (isFlipped)
		{
			// Each plane starts at its last row and gets a negative stride. Example: height 480
			// and line size 640 give a start offset of 640 × 479 = 306,560 and a stride of −640.
			FlipFrame(ref data, ref lineSize, image.Size.Size.Height, desc);
		}
		if (swapUv)
		{
			(data[2], data[1]) = (data[1], data[2]); // swap data[1] and data[2] for UV-NV12 ↔ VU-NV21
												   // Line sizes do not change for symmetrical planar formats
		}
	}

	/// <summary>
	/// Invoked by FFmpeg once per created buffer. When the last count drops, the pinned handles and
	/// the source frame are released. The lock and _resourcesDisposed make sure DisposeInternal
	/// runs only once, whether reached from here or from Dispose.
	/// </summary>
	private unsafe void FreeBuffer(void* opaque, byte* data)
	{
		using (_disposalLock.EnterScope())
		{
			if (Interlocked.Decrement(ref _refCount) == 0)
			{
				if (!_resourcesDisposed)
				{
					_resourcesDisposed = true;
					DisposeInternal();
				}
			}
		}


	}
	public static TimeSpan PtsToTime(long pts, AVRational timeBase) => TimeSpan.FromTicks(ffmpeg.av_rescale_q(pts, timeBase, _timeSpanTimeBase));
	public static long TimeToPts(TimeSpan time, AVRational timeBase) => ffmpeg.av_rescale_q(time.Ticks, _timeSpanTimeBase, timeBase);

	/// <summary>
	/// External consumers of this AVFrame increase ref count and register the ref pointer.
	/// E.g. when an encoder copies ::avFrame->buf with av_buffer_ref, the _refCount increases by 1
	/// so that we can ultimately unref the buffer once all consumers release it. This prevents
	/// data from being deleted prematurely.
	/// </summary>
	public unsafe void RegisterExternalBufferRef(AVBufferRef* bufferRef)
	{
		if (bufferRef == null) { return; }
		using (_disposalLock.EnterScope())
		{
			// Once disposed, new registrations are ignored and add no count.
			if (_isDisposed) { return; }
			_externalRefs.Add((nint)bufferRef);
			Interlocked.Increment(ref _refCount);
		}
	}

	/// <summary>
	/// External consumers of this AVFrame that increased the ref count should decrease their
	/// ref count here and unregister their ref pointer. This allows the disposed count to drop to zero.
	/// </summary>
	public unsafe void UnregisterExternalBufferRef(ref AVBufferRef* bufferRef)
	{
		if (bufferRef == null) { return; }
		using (_disposalLock.EnterScope())
		{
			// unregister and unref
			var ptr = (nint)bufferRef;
			// Only pointers registered here are unreferenced and decremented; unknown or already
			// removed pointers leave the count unchanged.
			if (_externalRefs.Remove(ptr))
			{
				ffmpeg.av_buffer_unref(ref bufferRef);
				Interlocked.Decrement(ref _refCount);
			}
		}
	}

	private unsafe AVFrame* _avFrame;
	private readonly GCHandle? _sampleBufferHandle;
	private readonly Ref<IVideoFrame>? _srcFrame;
	private readonly av_buffer_create_free _freeBuffer;
	private long _refCount;
	private GCHandle _freeBufferHandle;

	// foreign buffer ref tracking
	private unsafe readonly AVBufferRef*[] _refs = new AVBufferRef*[4];
	private readonly List<nint> _externalRefs = [];

	private volatile bool _isDisposed;
	private volatile bool _resourcesDisposed;
	private readonly Lock _disposalLock = new();

	public void Dispose()
	{
		using (_disposalLock.EnterScope())
		{
			if (_isDisposed) { return; }
			// only unref resources owned by us (other consumers are responsible for their own)
			var externalRefsInUse = 0;
			// Iterates over a snapshot so the list can be cleared after every entry is
			// unreferenced.
			var refs = _externalRefs.ToArray();
			for (var i = 0; i < refs.Length; i++)
			{
				nint bufPtr = refs[i];
				if (bufPtr != IntPtr.Zero)
				{
					unsafe
					{
						var bufferRef = (AVBufferRef*)bufPtr;
						ffmpeg.av_buffer_unref(ref bufferRef);
					}
					externalRefsInUse++;
				}
			}
			_externalRefs.Clear();
			for (var i = 0; i < externalRefsInUse; i++)
			{
				Interlocked.Decrement(ref _refCount);
			}

			// unref buffers
			for (sbyte i = 0; i < _refs.Length && _refs[i] != null; i++)
			{
				unsafe
				{
					ffmpeg.av_buffer_unref(ref _refs[i]);
				}
			}

			// unref frame
			ffmpeg.av_frame_free(ref _avFrame);

			// Drops the wrapper's own reference from construction. If FFmpeg still holds buffers,
			// cleanup waits for FreeBuffer.
			if (Interlocked.Decrement(ref _refCount) == 0)
			{
				if (!_resourcesDisposed)
				{
					_resourcesDisposed = true;
					DisposeInternal();
				}
			}
			_isDisposed = true;
		}
	}
	private void DisposeInternal()
	{
		if (_sampleBufferHandle is not null)
		{
			var handle = _sampleBufferHandle.Value;
			if (handle.IsAllocated) { handle.Free(); }
		}
		// Disposes the source frame only when its last native user is gone, so the pixel memory
		// stays valid while FFmpeg reads it.
		if (_srcFrame.HasValue) { _srcFrame.Value.Dispose(); }

		// Freed last: this handle keeps the callback alive while FFmpeg may still invoke it.
		if (_freeBufferHandle.IsAllocated) { _freeBufferHandle.Free(); }
	}
	static void FlipFrame(ref Span<nint> data, ref Span<int> linesize, int height, AVPixFmtDescriptor desc)
	{
		// flip linesizes
		for (sbyte i = 0; i < 4; i++)
		{
			// The palette plane holds no rows and stays as it is; chroma planes 1 and 2 have fewer
			// rows.
			if (i == 1 && desc.IsPaletted()) { continue; }
			var planeHeight = i is 1 or 2 ? libavutil.AV_CEIL_RSHIFT(height, desc.log2_chroma_h) : height;
			data[i] += linesize[i] * (planeHeight - 1);
			linesize[i] = -linesize[i];
		}
	}

	private unsafe void FlipFrame(AVFrame* avFrame, int height)
	{
		for (uint i = 0; i < 4; i++)
		{
			avFrame->data[i] = avFrame->data[i] + avFrame->linesize[i] * (height - 1);
			avFrame->linesize[i] *= -1;
		}
	}
}
