/*
 * Describes the plate bounding-box ONNX model: its names, a relative asset path, and a loader that
 * decrypts the file with SecurityHelper using fixed key and IV bytes. Yolo is the definition the
 * detector service uses when none is given.
 */
using System;
using System.IO;
using System.Linq;

using MelraLin.Video.ML.Base;
using MelraLin.Video.ML.Utils;

namespace MelraLin.Video.ML.Plate
{
    public record struct PlateBoundingBoxModelDefinition(string Name, string ModelDetailName, FileInfo ModelFileInfo,
        Func<FileInfo, byte[]> LoadModelBytes) : IOnnxModelDefinition
    {
        public static PlateBoundingBoxModelDefinition Yolo = new(
            "Plate BBOX model",
            "YOLO model",
            new FileInfo("Plate\\Assets\\yolo.onnx"),
            f => SecurityHelper.DecryptResourceFromFile(f.FullName,
                "MODEL_KEY_PLACEHOLDER_32_BYTES__"u8.ToArray(),
                "MODEL_IV_16BYTES"u8.ToArray()));
    }
}
