/*
 * Describes an ONNX model by two names and a model file, plus a delegate that reads that file into
 * bytes.
 */
namespace MelraLin.Video.ML.Base;

using System;
using System.IO;

public interface IOnnxModelDefinition
{
    string Name { get; }
    string ModelDetailName { get; }
    FileInfo ModelFileInfo { get; }
    Func<FileInfo, byte[]> LoadModelBytes { get; }
}
