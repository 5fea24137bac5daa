/*
 * Describes the SAM plate mask decoder ONNX model by its display name, detail label, asset file
 * and a delegate that turns that file into model bytes.
 */
using MelraLin.Video.Core.ML;
using MelraLin.Video.ML.Base;
using MelraLin.Video.ML.Utils;
using System;
using System.IO;

namespace MelraLin.Video.ML.Plate;

public record struct PlateMaskDecoderModelDefinition(
    string Name,
    string ModelDetailName,
    FileInfo ModelFileInfo,
    Func<FileInfo, byte[]> LoadModelBytes) : IOnnxModelDefinition
{
    public static PlateMaskDecoderModelDefinition
        SAM = new("Plate Mask decoder model", "SAM Decoder",
            new FileInfo("Plate\\Assets\\sam_decoder.onnx"),
            InFile =>
            {
                byte[] key = "YOUR_32_BYTE_AES_KEY_PLACEHOLDER"u8.ToArray();
                byte[] iv = "YOUR_16_BYTE_IV_"u8.ToArray();
                // Passes the file's full path with the key and IV, and returns whatever bytes the
                // helper produces.
                return SecurityHelper.DecryptResourceFromFile(InFile.FullName, key, iv);
            });
}
