/*
 * Converts MotionCaptureData to and from protobuf, either as an in-memory byte array or as a file
 * on disk.
 */
using System;
using System.IO;
using ProtoBuf;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.Model.Analysis.DataVisuals.MotionCapture.Serialization
{
    /// <summary>
    /// Protobuf-net helpers for motion capture data. A failed file write is logged and rethrown;
    /// every other failure is logged and swallowed, so callers must check for empty or null results
    /// instead of catching.
    /// </summary>
    public static class MotionCaptureDataSerializer
    {
        public static byte[] Serialize(MotionCaptureData data)
        {
            try
            {
                using var ms = new MemoryStream();
                Serializer.Serialize(ms, data);
                // ToArray copies out only the written bytes before the stream is disposed.
                return ms.ToArray();
            }
            catch (Exception e)
            {
                MotionCatalyst.Logging.Log.Model.Error(e, $"Failed to serialize mocap data : {data}");
                // An empty array marks a failure, so callers must check the length rather than
                // expect an exception.
                return Array.Empty<byte>();
            }
        }

        public static MotionCaptureData? Deserialize(byte[] data)
        {
            try
            {
                // A null array makes the MemoryStream constructor throw inside the try, so the
                // method returns null.
                using var ms = new MemoryStream(data);
                return Serializer.Deserialize<MotionCaptureData>(ms);
            }
            catch (Exception e)
            {
                MotionCatalyst.Logging.Log.Model.Error(e, $"Failed to deserialize mocap data from byte array");
                return null;
            }
        }

        public static void SerializeToFile(MotionCaptureData data, string filePath)
        {
            try
            {
                // File.Create overwrites any existing file at this path.
                using var fs = File.Create(filePath);
                Serializer.Serialize(fs, data);
            }
            catch (Exception e)
            {
                MotionCatalyst.Logging.Log.Model.Error(e, $"Failed to serialize to file: {filePath}");
                // A bare throw keeps the original stack trace after the error is logged.
                throw;
            }
        }

        public static MotionCaptureData? DeserializeFromFile(string filePath)
        {
            try
            {
                // A missing or unreadable file throws here, which is logged and turned into a null
                // result.
                using var fs = File.OpenRead(filePath);
                return Serializer.Deserialize<MotionCaptureData>(fs);
            }
            catch (Exception e)
            {
                MotionCatalyst.Logging.Log.Model.Error(e, $"Failed to deserialize from file: {filePath}");
                return null;
            }
        }
    }
}
