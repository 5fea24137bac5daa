/*
 * Preprocesses frames through video filter chains, one per batch slot, each created lazily from
 * the first frame's media type with the model's normalization filter merged in and reconfigured on
 * every call. A single frame goes straight to a tensor. A batch is filtered frame by frame, and
 * the first planes are packed back to back into one tall pooled image before conversion. The first
 * dimension of the tensor shape fixes the batch size, and both input overloads dispose the frames
 * they are given.
 */
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Encoding;
using MelraLin.Video.Core.Filtering;
using MelraLin.Video.Filtering;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.ML.Extensions;
using MelraLin.Utils.Types;
using Microsoft.ML.OnnxRuntime;
using TelnoRen.Utilities.Ref;
using MelraLin.MotionCatalyst.DomainModel.Video;

namespace MelraLin.Video.ML.Preprocessing;

public sealed class PreprocessorVideoFilterChain : MelraLin.Video.ML.Base.IPreprocessor, IDisposable
{
	private readonly long[] _tensorShape;

	private readonly Type _tensorType;

	private readonly VideoNormalizationFilter _normalizationFilter;

	private readonly VideoFilterChainFactory _videoFilterChainFactory;

	/// <summary>
	/// A single-element array, because the filter chains take a list of output formats.
	/// </summary>
	private readonly ImageFormat[] _outputFormats;

	private readonly int _batchSize;

	/// <summary>
	/// One chain per batch slot; an entry stays null until its slot is first used.
	/// </summary>
	private readonly IVideoFilterChain[] _videoFilterChains;

	/// <summary>
	/// Supplies the combined batch image and is created with checkAllReleasedOnDispose set to
	/// false.
	/// </summary>
	private readonly NativeImageRefPool _nativeImageAllocator;

	public PreprocessorVideoFilterChain(VideoFilterChainFactory videoFilterChainFactory, ImageFormat outputFormat, long[] tensorShape, Type tensorType, VideoNormalizationFilter normalizationFilter)
	{
		_videoFilterChainFactory = videoFilterChainFactory;
		_tensorShape = tensorShape;
		_tensorType = tensorType;
		_normalizationFilter = normalizationFilter;
		_outputFormats = new ImageFormat[1] { outputFormat };
		_batchSize = (int)tensorShape[0];
		_videoFilterChains = new IVideoFilterChain[_batchSize];
		_nativeImageAllocator = new NativeImageRefPool(new NativeImageAllocator(), checkAllReleasedOnDispose: false);
	}

	public Ref<OrtValue> PreprocessAndConvertToOrtValue(Ref<NativeImage> image, ImageProcessingTransforms processingTransform)
	{
		using (Ref<NativeImage> _ = image)
		{
			// This overload handles only a batch of one; any other batch size throws.
			ArgumentOutOfRangeException.ThrowIfNotEqual(_batchSize, 1, "_batchSize");
			// The chain is created once, with the normalization filter merged into the transforms,
			// and then reused for later frames.
			IVideoFilterChain videoFilterChain = _videoFilterChains[0] ?? (_videoFilterChains[0] = _videoFilterChainFactory.Create(image.Value.MediaType, processingTransform with { NormalizationFilter = _normalizationFilter }, scaleToRemoveNonSquarePixels: false, _outputFormats));
			videoFilterChain.Configure(image.Value.MediaType, processingTransform, _outputFormats);
			using Ref<NativeImage> ref2 = videoFilterChain.PushAndGetSingle(image.Share());
			return ref2.ToOrtValue(_tensorType, _tensorShape);
		}
	}

	public Ref<OrtValue> PreprocessAndConvertToOrtValue(RefArray<NativeImage> images, ImageProcessingTransforms[] processingTransforms)
	{
		using (RefArray<NativeImage> _ = images)
		{
			// The frame count must match the batch size exactly, or the call throws.
			ArgumentOutOfRangeException.ThrowIfNotEqual(_batchSize, images.Length, "_batchSize");
			using RefArray<NativeImage> refArray = new RefArray<NativeImage>(_batchSize);
			for (int i = 0; i < _batchSize; i++)
			{
				ImageProcessingTransforms processingTransforms2 = processingTransforms[i] with { NormalizationFilter = _normalizationFilter };
				IVideoFilterChain videoFilterChain = _videoFilterChains[i] ?? (_videoFilterChains[i] = _videoFilterChainFactory.Create(images[i].Value.MediaType, processingTransforms2, scaleToRemoveNonSquarePixels: false, _outputFormats));
				videoFilterChain.Configure(images[i].Value.MediaType, processingTransforms[i], _outputFormats);
				refArray[i] = videoFilterChain.PushAndGetSingle(images[i].Share());
			}
			return CombineFramesToOrtValue(refArray.Share());
		}
	}

	/// <summary>
	/// Assumes every frame's plane 0 has the same byte size as the first frame's, because frame i
	/// is copied to byte offset i * size. For example, a batch of 2 with 1000-byte frames gives an
	/// image twice as tall, with frame 1 in bytes 1000 to 1999.
	/// </summary>
	private Ref<OrtValue> CombineFramesToOrtValue(RefArray<NativeImage> images)
	{
		using RefArray<NativeImage> _ = images;
		NativeImage value = images[0].Value;
		ulong size = value[0].Size;
		// Same width, height times the batch size, so the frames stack vertically in a single
		// plane.
		NativeImageSize imageSize = new NativeImageSize(new Size(value.Size.Size.Width, value.Size.Size.Height * _batchSize), value.MediaType.ImageFormat.PixelFormat, 1);
		ImageMediaType positionFormat = ImageMediaType.Cache.CreateCached(imageSize, ColorRange.Full, ColorSpace.BT709);
		using Ref<NativeImage> refArray = _nativeImageAllocator.GetObject(new NativeImageDef(positionFormat, imageSize));
		for (int i = 0; i < _batchSize; i++)
		{
			ReadOnlySpan<byte> readOnlySpan = images[i].Value[0].AsSpan<byte>();
			Span<byte> destination = refArray.Value[0].AsSpan<byte>().Slice(i * (int)size, (int)size);
			readOnlySpan.CopyTo(destination);
		}
		return refArray.ToOrtValue(_tensorType, _tensorShape);
	}

	public void Dispose()
	{
		IVideoFilterChain[] videoFilterChains = _videoFilterChains;
		foreach (IVideoFilterChain videoFilterChain in videoFilterChains)
		{
			// The null-conditional call covers slots that were never used.
			videoFilterChain?.Dispose();
		}
		_nativeImageAllocator.Dispose();
	}
}
