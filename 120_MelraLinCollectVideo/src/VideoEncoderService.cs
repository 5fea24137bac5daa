/*
 * Encodes a shared reference to a frame interval into a randomly named file in a given directory.
 * It also reports whether the encoder applied a color correction matrix. EncodeToFilesAsync
 * disposes the reference it receives and passes a Share() of it down. CreateEncodeFramesTaskAsync
 * does the same when it hands frames to the encoder.
 */
using System.Globalization;
using System.Threading.Tasks;
using MelraLin.Collect.Core.Video;
using MelraLin.Collect.Video.Capture;
using MelraLin.Video.Encoding;
using MelraLin.Video.Filtering.DirectX;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Collect.Video;

/// <summary>
/// ColorCorrectionMatrixApplied is copied as is from the encoder, null included.
/// </summary>
public sealed record EncodedVideoFile(FileInfo File, bool? ColorCorrectionMatrixApplied);

public class VideoEncoderService
{
	private readonly VideoCaptureFileEncoderFactory _videoCaptureFileEncoderFactory;

	public VideoEncoderService(VideoCaptureFileEncoderFactory videoCaptureFileEncoderFactory)
	{
		_videoCaptureFileEncoderFactory = videoCaptureFileEncoderFactory;
	}

	/// <summary>
	/// Meant for subclasses; the factory field stays null, so encoding through the base method
	/// needs the public constructor.
	/// </summary>
	protected VideoEncoderService()
	{

	}

	public virtual async Task<EncodedVideoFile> EncodeToFilesAsync(
		Ref<IVideoFramesForInterval> videoFrames,
		TimeSpan timeOffset, DirectoryInfo tempDirectory, IProgress<double> progress,
		IVideoFilterProcessingStateModel? videoFilterProcessingStateModel = null,
		IEncodePassObserver? passObserver = null, CancellationToken cancellationToken = default)
	{
		using var disposable = videoFrames;
		ArgumentNullException.ThrowIfNull(tempDirectory);

		// Reports 0 before any work starts; the null-conditional allows a null progress.
		progress?.Report(0);

		return await CreateEncodeFramesTaskAsync(videoFrames.Share(), timeOffset, progress, tempDirectory,
			videoFilterProcessingStateModel, passObserver, cancellationToken);
	}

	private async Task<EncodedVideoFile> CreateEncodeFramesTaskAsync(Ref<IVideoFramesForInterval> videoFrames,
		TimeSpan timeOffset, IProgress<double> progress,
		DirectoryInfo tempDirectory, IVideoFilterProcessingStateModel? videoFilterProcessingStateModel,
		IEncodePassObserver? passObserver = null, CancellationToken ct = default)
	{
		using var disposable = videoFrames;
		// The random name's extension is replaced by the container format name in lowercase; for
		// example, an enum value named Mp4 would give ".mp4".
		var tempFileName = Path.GetRandomFileName();
		tempFileName = Path.ChangeExtension(tempFileName,
			VideoCaptureFileEncoder.ContainerFormat.ToString().ToLower(CultureInfo.InvariantCulture));

		var tempFilePath = new FileInfo(Path.Combine(tempDirectory.FullName,
			tempFileName));

		ArgumentNullException.ThrowIfNull(tempDirectory);

		var encoder = _videoCaptureFileEncoderFactory.Create(videoFrames.Share(), videoFrames.Value.VideoSource,
			videoFilterProcessingStateModel);
		// The encoder is disposed only after the encode is awaited and
		// ColorCorrectionMatrixApplied is read, because the record is built before the method
		// returns.
		using var _ = encoder;
		return new EncodedVideoFile(
			await encoder.EncodeFramesToFileAsync(timeOffset, tempFilePath, progress, passObserver, ct),
			encoder.ColorCorrectionMatrixApplied);
	}
}
