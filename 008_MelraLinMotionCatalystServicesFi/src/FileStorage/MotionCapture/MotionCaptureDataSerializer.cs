using System;
using System.IO;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MotionCatalyst.Logging;
using ProtoBuf;

namespace MelraLin.MotionCatalyst.Services.Files.FileStorage.MotionCapture;

/// <summary>
/// Helper class for serializing and deserializing MotionCaptureData to/from binary protobuf format.
/// </summary>
public static class MotionCaptureDataSerializer
{
  /// <summary>
  /// Serializes MotionCaptureData to a byte array using protobuf-net.
  /// </summary>
  /// <param name="data">The MotionCaptureData to serialize</param>
  /// <returns>Byte array containing the serialized data</returns>
  public static byte[] Serialize(MotionCaptureData data)
  {
    // Any failure is logged and turned into an empty array, so callers must treat a zero-length
    // result as failure rather than as valid output.
    try
    {
      using var memoryStream = new MemoryStream();
      Serializer.Serialize(memoryStream, data);
      return memoryStream.ToArray();
    }
#pragma warning disable CA1031
    catch (Exception e)
#pragma warning restore CA1031
    {
      // Interpolates the data's ToString() into the log message.
      Log.Model.Error(e, $"Failed to serialize mocap data : {data}");
      return Array.Empty<byte>();
    }
  }

  /// <summary>
  /// Deserializes a byte array back into MotionCaptureData.
  /// </summary>
  /// <param name="data">The byte array containing serialized data</param>
  /// <returns>The deserialized MotionCaptureData, or null if deserialization fails</returns>
  public static MotionCaptureData Deserialize(byte[] data)
  {
    try
    {
      // A null array makes the MemoryStream constructor throw, which is caught below, so null
      // input returns null.
      using var memoryStream = new MemoryStream(data);
      return Serializer.Deserialize<MotionCaptureData>(memoryStream);
    }
#pragma warning disable CA1031
    catch (Exception e)
#pragma warning restore CA1031
    {
      Log.Model.Error(e, $"Failed to deserialize mocap data from byte array");
      return null;
    }
  }

  /// <summary>
  /// Serializes MotionCaptureData directly to a file using protobuf-net.
  /// This is more efficient than the byte[] approach for large files.
  /// </summary>
  /// <param name="data">The MotionCaptureData to serialize</param>
  /// <param name="filePath">The path where the data should be saved</param>
  public static void SerializeToFile(MotionCaptureData data, string filePath)
  {
    try
    {
      // File.Create truncates an existing file. If serialization fails partway, a partial file may
      // remain; the error is logged and rethrown.
      using var fileStream = File.Create(filePath);
      Serializer.Serialize(fileStream, data);
    }
    catch (Exception e)
    {
      Log.Model.Error(e, $"Failed to serialize to file: {filePath}");
      throw;
    }
  }

  /// <summary>
  /// Deserializes MotionCaptureData directly from a file using protobuf-net.
  /// </summary>
  /// <param name="filePath">The path to the serialized data file</param>
  /// <returns>The deserialized MotionCaptureData, or null if deserialization fails</returns>
  public static MotionCaptureData DeserializeFromFile(string filePath)
  {
    // Checked before opening so that empty or whitespace paths return null without writing a log
    // entry.
    if (string.IsNullOrWhiteSpace(filePath))
    {
      return null;
    }

    try
    {
      using var fileStream = File.OpenRead(filePath);
      return Serializer.Deserialize<MotionCaptureData>(fileStream);
    }
    catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException)
    {
      Log.Model.Warn(e, $"Motion capture data file does not exist: {filePath}");
      return null;
    }
#pragma warning disable CA1031
    catch (Exception e)
#pragma warning restore CA1031
    {
      Log.Model.Error(e, $"Failed to deserialize from file: {filePath}");
      return null;
    }
  }
}
