/*
 * Describes the person detection models a runner can load, as records of fixed values and
 * functions, and picks one by enum or as the default. Each definition pairs an input size with a
 * matching resize filter, ImageNet normalization, a float tensor shape built from the batch size,
 * a factory for output buffers, and a model file that is decrypted when its bytes are loaded.
 */
using System;
using System.IO;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.Core.ML;
using MelraLin.Video.ML.Base;
using MelraLin.Video.ML.Utils;

namespace MelraLin.Video.ML.Person;
    
/// <summary>
/// Positional record implementing IOnnxModelDefinition; InputShape and CreateOutput take the batch
/// size, so one definition serves any batch, and LoadModelBytes receives ModelFileInfo.
/// </summary>
public sealed record PersonDetectModelDefinition(string Name, 
    string ModelDetailName, 
    ImagePixelFormatEnum InputFormat, 
    VideoResizeFilter VideoResizeFilter, 
    VideoNormalizationFilter VideoNormalizationFilter, 
    Size InputResolution, 
    Func<long, long[]> InputShape, 
    Type InputTensorType, 
    Func<int, PersonDetectorService.PersonOutputBase> CreateOutput,
    FileInfo ModelFileInfo,
    Func<FileInfo, byte[]> LoadModelBytes) : IOnnxModelDefinition
{
    public static PersonDetectModelDefinition Default => RTMDet_M_F32;

    /// <summary>
    /// Only Medium and Nano are mapped; any other value, including an undefined integer cast to the
    /// enum, throws ArgumentOutOfRangeException.
    /// </summary>
    public static PersonDetectModelDefinition FromEnum(PersonDetectModelEnum objThird)
    {
        return objThird switch
        {
            PersonDetectModelEnum.Medium => RTMDet_M_F32,
            PersonDetectModelEnum.Nano => RTMDet_N_F32,
            _ => throw new ArgumentOutOfRangeException(nameof(objThird), objThird, null)
        };
    }

    /// <summary>
    /// Static field initializers run in textual order, so this size and the filter below must stay
    /// above RTMDet_M_F32, which reads both when it is built.
    /// </summary>
    public static Size Size640 = new(640, 640);
    private static readonly VideoResizeFilter RtmDetResizeMedium = new(Size: Size640,
        KeepAspect: false, 
        Center: false,
        ResizeAlgorithm: ResizeAlgorithmEnum.NearestNeighbor, 
        BackgroundColor: ImageNetConstants.GrayBackground);

    /// <summary>
    /// Medium model at 640 by 640; a batch of 4 gives the shape [4, 3, 640, 640], with three
    /// channels from RGB24. FileInfo resolves the relative model path against the current directory
    /// when this field is initialized.
    /// </summary>
    public static PersonDetectModelDefinition RTMDet_M_F32 = new(
        "Person Detect Medium",
        "RTMDet Medium F32",
        InputFormat: ImagePixelFormatEnum.RGB24,
        RtmDetResizeMedium,
        VideoNormalizationFilter.ImageNet,
        InputResolution: Size640,
        InputShape: batchSize => [batchSize, 3, Size640.Height, Size640.Width],
        InputTensorType: typeof(float),
        CreateOutput: batchSize => new PersonDetectorService.PersonOutputF32(batchSize, 8400),
        ModelFileInfo: new FileInfo(Path.Combine("Person", "Assets", "persondetect2.onnx")),
        LoadModelBytes: file => SecurityHelper.DecryptResourceFromFile(file.FullName,
            "KEY_PLACEHOLDER1"u8.ToArray(),
            "IV_PLACEHOLDER16"u8.ToArray())
    );

    public static Size Size320 = new(320, 320);
    private static readonly VideoResizeFilter RtmDetResizeNano = new(Size: Size320,
        KeepAspect: false, 
        Center: false,
        ResizeAlgorithm: ResizeAlgorithmEnum.NearestNeighbor, 
        BackgroundColor: ImageNetConstants.GrayBackground);

    /// <summary>
    /// Same layout as the medium model at 320 by 320, so a batch of 2 gives [2, 3, 320, 320]; its
    /// output buffer is sized with 2100 instead of 8400, and it loads a different file through the
    /// same decryption.
    /// </summary>
    public static PersonDetectModelDefinition RTMDet_N_F32 = new(
        "Person Detect Nano",
        "RTMDet Nano F32",
        InputFormat: ImagePixelFormatEnum.RGB24,
        RtmDetResizeNano,
        VideoNormalizationFilter.ImageNet,
        InputResolution: Size320,
        InputShape: batchSize => [batchSize, 3, Size320.Height, Size320.Width],
        InputTensorType: typeof(float),
        CreateOutput: batchSize => new PersonDetectorService.PersonOutputF32( batchSize, 2100),
        ModelFileInfo: new FileInfo(Path.Combine("Person", "Assets", "persondetect3.onnx")),
        LoadModelBytes: file => SecurityHelper.DecryptResourceFromFile(file.FullName,
            "KEY_PLACEHOLDER1"u8.ToArray(),
            "IV_PLACEHOLDER16"u8.ToArray())
    );
}
