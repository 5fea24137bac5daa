/*
 * Owns the GPU input textures and shader resource views that one IEffectInputAndConvert reads, and
 * fills them from decoded frames. The constructor creates one texture per InputTextureConfig entry
 * and its views. UploadImage copies each plane, or the frame's own Direct3D texture, into them.
 * Apply binds the views to the pixel and vertex shader slots before drawing, and Unapply clears
 * those slots afterwards.
 */
using System.Runtime.InteropServices;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Interop;
using SharpDX;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;
using Buffer = System.Buffer;
using IDisposable = System.IDisposable;

namespace MelraLin.Video.Filtering.DirectX;

public sealed class EffectConvertUploadContextVideoFrame : IDisposable
{
	private readonly ShaderResourceView?[] _inputTextureView;
	private readonly Texture2D?[] _inputTextures;

	public IEffectInputAndConvert EffectConvert { get; }


	public EffectConvertUploadContextVideoFrame(
		Device device,
		IEffectInputAndConvert effectConvert)
	{
		EffectConvert = effectConvert;
		_inputTextures = new Texture2D[effectConvert.InputTextureConfig.Length];
		// One view per InputResourceViewConfig entry if that config exists, otherwise one view per
		// texture.
		_inputTextureView = new ShaderResourceView[effectConvert.InputResourceViewConfig?.Length ?? effectConvert.InputTextureConfig.Length];

		for (var i = 0; i < effectConvert.InputTextureConfig.Length; i++)
		{
			_inputTextures[i] = new Texture2D(device, effectConvert.InputTextureConfig[i]);
		}

		if (effectConvert.InputResourceViewConfig != null)
		{
			for (var i = 0; i < effectConvert.InputResourceViewConfig.Length; i++)
			{
				// Item2 is the index of the texture to view and Item1 the view description, so
				// several views may point at one texture.
				var c = effectConvert.InputResourceViewConfig[i];
				_inputTextureView[i] = new ShaderResourceView(device, _inputTextures[c.Item2],
					c.Item1);
			}
		}
		else
		{
			for (var i = 0; i < effectConvert.InputTextureConfig.Length; i++)
			{
				_inputTextureView[i] = new ShaderResourceView(device, _inputTextures[i]);
			}
		}
	}


	public void UploadImage(Ref<NativeImage> image, DeviceContext deviceContext)
	{
		if(image == default) 
		throw new ArgumentNullException(nameof(image));

		// Only the size is checked against the configured media type; the pixel format is not.
		if (image.Value.MediaType.Size != EffectConvert.InputMediaType.Size)
		{
			throw new ArgumentException("videoFrame size != configured size");
		}

		// The image reference is disposed after the copy. The lock serializes uploads on this
		// instance.
		using (image)
		lock (this)
		{
			// Texture index i doubles as the source plane index, or as the default subresource
			// index for texture frames.
			for (var i = 0; i < _inputTextures.Length; i++)
			{
				// Frames in a Direct3D texture pixel format hold a native texture pointer in place
				// of pixel bytes.
				if (image.Value.MediaType.ImageFormat.PixelFormat.IsD3DTexture())
				{
					CopyVideoFrameTextureToTexture(deviceContext, image.Value, i, _inputTextures[i]!);
				}
				else
				{
					CopyVideoFrameImageToTexture(deviceContext, image.Value, i, _inputTextures[i]!);
				}
			}
		}
	}

	private static unsafe void CopyVideoFrameTextureToTexture(DeviceContext deviceContext, NativeImage srcImage,
		int srcSubResourceIndex,
		Texture2D dstTexture)
	{
		var srcTexture = (IntPtr)srcImage[0];

		// The wrapper below releases one reference when disposed, so one is added first to keep
		// the frame's own reference intact.
		Marshal.AddRef(srcTexture);
			//Create managed objects to hold AVFrames unmanaged image which we can then copy into our texture
			using (var texture2D = new Texture2D(srcTexture))
			{
				Marshal.AddRef(texture2D.Device.NativePointer);

				// A second entry in the image is read as the subresource index and replaces the
				// index passed in.
				if (srcImage.Length > 1)
				{
					srcSubResourceIndex = (int)(IntPtr)srcImage[1];
				}

				// A null box copies the whole source subresource into subresource 0 of the
				// destination.
				deviceContext.CopySubresourceRegion(texture2D, srcSubResourceIndex, null,
					dstTexture, 0);
			}
	}

	private static unsafe void CopyVideoFrameImageToTexture(DeviceContext deviceContext, NativeImage srcImage,
		int frameImageIndex,
		Texture2D dstTexture)

	{
		//Grab our image data from our video frame
		var image = srcImage[frameImageIndex];
		var srcLineSize = srcImage.GetLineSize(frameImageIndex);

		// Default-usage textures cannot be mapped, so the data goes through UpdateSubresource with
		// the source pitch over the full width and height.
		if (dstTexture.Description.Usage == ResourceUsage.Default)
		{
			var inputBox = new DataBox((IntPtr)image, srcLineSize, 0);
			var region = new ResourceRegion(0, 0, 0, dstTexture.Description.Width, dstTexture.Description.Height, 1);
			deviceContext.UpdateSubresource(inputBox, dstTexture, 0, region);
			return;
		}

		// WriteDiscard drops the previous contents, so every row below must be written.
		var box = deviceContext.MapSubresource(dstTexture, 0, MapMode.WriteDiscard, MapFlags.None);

		try
		{
			// When the pitches match, the plane is one block: a pitch of 1920 and a height of 1080
			// give 2,073,600 bytes.
			if (box.RowPitch == srcLineSize)
			{
				var byteCount = (ulong)(srcLineSize * dstTexture.Description.Height);
				Buffer.MemoryCopy((void*)image, (void*)box.DataPointer, byteCount, byteCount);
				return;
			}

			//We cant just copy without aligment anymore, as we need this to correctly align the buffer for for DirectX
			var srcLineSizeWithoutAlignment = libavutil.ImageGetLineSizeMemoized.Invoke((FFmpegPixelFormatHelper.GetFFmpegFormat(srcImage.MediaType.ImageFormat.PixelFormat), srcImage.MediaType.Size.Width, frameImageIndex));

			// srcLineSizeWithoutAlignment is the unpadded row length FFmpeg reports for this
			// format, width and plane. Only that many bytes are copied per row. Example: source
			// pitch 2048, unpadded 1920, RowPitch 1984 copies 1920 bytes per row, stepping 2048 in
			// the source and 1984 in the destination.
			if (box.RowPitch < srcLineSizeWithoutAlignment)
			{
				throw new ArgumentOutOfRangeException(nameof(srcLineSize), "Source line size (without alignment) must be <= to the destination texture RowPitch").AddData(box.RowPitch, "box.RowPitch").AddData(srcLineSize, nameof(srcLineSize));
			}

			var destPtr = (byte*)box.DataPointer;
			var sourcePtr = (byte*)(IntPtr)image;

			// Above 64 rows the copy runs in parallel; each row works out its own offsets from i,
			// so no pointer is shared.
			if (dstTexture.Description.Height > 64)
			{
				Parallel.For(0, dstTexture.Description.Height,
					i =>
					{
						var dPtr = destPtr + i * box.RowPitch;

						Buffer.MemoryCopy(sourcePtr + i * srcLineSize, dPtr, box.RowPitch, srcLineSizeWithoutAlignment);
					});
			}
			else
			{
				for (var i = 0; i < dstTexture.Description.Height; i++)
				{
					Buffer.MemoryCopy(sourcePtr, destPtr, box.RowPitch, srcLineSizeWithoutAlignment);
					destPtr += box.RowPitch;
					sourcePtr += srcLineSize;
				}
			}
		}
		finally
		{
			// Runs even when the copy throws, so the texture is never left mapped.
			deviceContext.UnmapSubresource(dstTexture, 0);
		}
	}

	/// <summary>
	/// View and texture arrays may differ in length, so each is freed in its own loop.
	/// </summary>
	public void Dispose()
	{
		for (var i = 0; i < _inputTextureView.Length; i++)
		{
			_inputTextureView[i]?.Dispose();
		}

		for (var i = 0; i < _inputTextures.Length; i++)
		{
			_inputTextures[i]?.Dispose();
		}
	}

	public void Apply(DeviceContext deviceContext)
	{
		// View i goes to slot i in both the pixel and vertex shader stages; Unapply clears the
		// same slots.
		for (var i = 0; i < _inputTextureView.Length; i++)
		{
			deviceContext.PixelShader.SetShaderResource(i, _inputTextureView[i]);
			deviceContext.VertexShader.SetShaderResource(i, _inputTextureView[i]);
		}
	}

	public void Unapply(DeviceContext deviceContext)
	{
		for (var i = 0; i < _inputTextureView.Length; i++)
		{
			deviceContext.PixelShader.SetShaderResource(i, null);
			deviceContext.VertexShader.SetShaderResource(i, null);
		}
	}
}
