/*
 * Describes an ONNX pose model. It sets how input frames are resized and normalized, the input
 * tensor shape and element type, and how output buffers are allocated and post-processed into
 * PoseDetectionResult arrays. It also sets where the model bytes are loaded from and how. One
 * float32 RTMPose X-Large configuration is defined and exposed as Default.
 */
using System.IO;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Pose;
using MelraLin.Video.Core;
using static MelraLin.Video.Core.FFmpegProbeResult;
using static MelraLin.Video.Core.ML.ImageNetConstants;
using ReactiveUI;
using MelraLin.Utils.Types;
using MelraLin.Video.ML.Base;
using MelraLin.Video.ML.Utils;

namespace MelraLin.Video.ML.Pose;

/// <summary>
/// Model configuration for pose detection and post-process.
/// </summary>
public sealed record PoseDetectModelDefinition(
    string Name,
    string ModelDetailName,
    ImagePixelFormatEnum InputFormat,
    VideoResizeFilter VideoResizeFilter,
    VideoNormalizationFilter VideoNormalizationFilter,
    Size InputResolution,
    Func<int, long[]> InputShape,
    Type InputTensorType,
    Func<PoseDetectorService.PoseOutputBase, System.Drawing.RectangleF[], PoseDetectionResult[]> PostProcess,
    Func<int, PoseDetectorService.PoseOutputBase> CreateOutput,
    FileInfo ModelFileInfo,
    Func<FileInfo, byte[]> LoadModelBytes) : IOnnxModelDefinition
{
    /// <summary>
    /// Shared by the resize filter, InputResolution, InputShape and CreateOutput, so one change
    /// keeps all four consistent.
    /// </summary>
    public static Size RTMPose_X_Size = new Size(288, 384);
    
    public static PoseDetectModelDefinition RTMPose_X_F32 = new PoseDetectModelDefinition(
        Name: "Person Pose X-Large",
        ModelDetailName: "RTMPose X-Large F32",
        InputFormat: ImagePixelFormatEnum.BGR24,
        VideoResizeFilter: new VideoResizeFilter(
            Size: RTMPose_X_Size,
            KeepAspect: false,
            Center: true,
            ResizeAlgorithm: ResizeAlgorithmEnum.Lanczos,
            BackgroundColor: GrayBackground),
        VideoNormalizationFilter: VideoNormalizationFilter.ImageNet,
        InputResolution: RTMPose_X_Size,
        InputShape: batchSize => [batchSize, 3, RTMPose_X_Size.Height, RTMPose_X_Size.Width],
        InputTensorType: typeof(float),
        PostProcess: (x, f) => x.Postprocess(f),
        CreateOutput: batchSize => new PoseDetectorService.PoseOutputF32(batchSize, RTMPose_X_Size, 2f),
        ModelFileInfo: new FileInfo(Path.Combine("Pose", "Assets", "pose1.onnx")),
        LoadModelBytes: f => SecurityHelper.DecryptResourceFromFile(
            f.FullName,
            "<model-key>"u8.ToArray(),
            "<model-iv>"u8.ToArray()));


    /// <summary>
    /// Static initializers run in declaration order, so RTMPose_X_F32 is already set and Default
    /// refers to that same instance.
    /// </summary>
    public static PoseDetectModelDefinition Default = RTMPose_X_F32;
}
