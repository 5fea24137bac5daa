/*
 * Defines the single plate mask encoder model: a record struct naming it, pointing at its ONNX
 * file under Plate\Assets, and supplying a loader that decrypts that file with fixed key and IV
 * bytes through SecurityHelper.
 */
using System;
using System.IO;
using MelraLin.Video.ML.Base;
using MelraLin.Video.ML.Utils;

namespace MelraLin.Video.ML.Plate;

public record struct PlateMaskEncoderModelDefinition(string Name, string ModelDetailName, FileInfo ModelFileInfo, Func<FileInfo, byte[]> LoadModelBytes)
    : IOnnxModelDefinition
{
    public static PlateMaskEncoderModelDefinition SAM = new PlateMaskEncoderModelDefinition(
        "Plate Mask encoder model", 
        "SAM Encoder", 
        new FileInfo("Plate\\Assets\\sam_encoder.onnx"), 
        file => SecurityHelper.DecryptResourceFromFile(file.FullName,
            "KEY_PLACEHOLDER_32_BYTES_0000000"u8.ToArray(),
            "IV_PLACEHOLDER16"u8.ToArray())
        );
}
