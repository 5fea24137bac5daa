/*
 * Saves and loads force plate recordings. New data is written in a protobuf layout, and files are
 * read either as that layout (.pbuf) or as a legacy binary layout (.dat). Saving turns ForceData
 * into a ForcePlateSerializationData whose samples map serialized channel indices to values, using
 * one of two fixed channel tables chosen by the data version. Loading does the reverse: it checks
 * that every sample has the same key sequence and maps the keys back to channel indices through
 * the inverse table. Legacy data has a separate path that muxes per-channel time series into
 * frames.
 */
using System.Globalization;

using BinaryFormatDataStructure;

using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.MotionCatalyst.Services.Files.FileStorage.LegacyDeserializers;
using ForcePlateDataChannels = MelraLin.Collect.Core.ForcePlate.ForcePlateDataChannels;
using ForcePlateDataVersion = MelraLin.Collect.Core.ForcePlate.ForcePlateDataVersion;

using MotionCatalyst.Logging;

using ProtoBuf;

using SamplingMuxing = TelnoRen.Utilities.Sampling.Muxing;
using TelnoRen.Collect.HardwareVersions;

using UnitsNet;
using UnitsNet.NumberExtensions.NumberToAngle;

using MelraLin.Utils.Profiling;
using MelraLin.Utils.Extensions;

namespace MelraLin.MotionCatalyst.Services.Files.FileStorage.Forceplate;

public sealed class ForcePlateDataSerializer : IDisposable
{
    /// <summary>
    /// Written as the unit field of V0/V1 records; V2 records write 0 instead.
    /// </summary>
    private const int KilogramUnitEnumValue = 4;

    public enum DataSerializationFormat
    {
        V1_BinaryFormatter = 0,
        V2_Protobuf = 1
    }

    /// <summary>
    /// Stream factory used only by SaveDataToDisk. It defaults to File.Create and can be replaced
    /// within the assembly to redirect output.
    /// </summary>
    internal Func<string, Stream> CreateFile { get; set; } = File.Create;

    /// <summary>
    /// Fixed table from V1 channels to serialized keys 0–9. Saving writes only the seven force
    /// channels (keys 2–8), never the reserved ones.
    /// </summary>
    private static readonly Dictionary<ForcePlateDataChannels.V1, int> ChannelV1ToSerializedChannelIndex =
         new()
         {
             { ForcePlateDataChannels.V1.Reserved, 0 },
             { ForcePlateDataChannels.V1.Reserved2, 1 },
             { ForcePlateDataChannels.V1.BackLeftZ, 2 },
             { ForcePlateDataChannels.V1.BackRightZ, 3 },
             { ForcePlateDataChannels.V1.FrontLeftZ, 4 },
             { ForcePlateDataChannels.V1.FrontRightZ, 5 },
             { ForcePlateDataChannels.V1.FrontX, 6 },
             { ForcePlateDataChannels.V1.BackX, 7 },
             { ForcePlateDataChannels.V1.MiddleY, 8 },
             { ForcePlateDataChannels.V1.Reserved3, 9 }
         };

    /// <summary>
    /// Reverse lookup used when loading version 0/1 data. Static initializers run in textual order,
    /// so this must stay below the forward table it reads.
    /// </summary>
    private static readonly Dictionary<int, ForcePlateDataChannels.V1> ChannelV1ToSerializedChannelIndexInverse =
        ChannelV1ToSerializedChannelIndex.ToDictionary(v => v.Value, v => v.Key);

    /// <summary>
    /// Table for V2 six-axis data: forces take keys 0–2 and moments take keys 3–5.
    /// </summary>
    private static readonly Dictionary<ForcePlateDataChannels.V2, int> ChannelV2ToSerializedChannelIndex = new()
    {
        { ForcePlateDataChannels.V2.Fx, 0 },
        { ForcePlateDataChannels.V2.Fy, 1 },
        { ForcePlateDataChannels.V2.Fz, 2 },
        { ForcePlateDataChannels.V2.Mx, 3 },
        { ForcePlateDataChannels.V2.My, 4 },
        { ForcePlateDataChannels.V2.Mz, 5 }
    };

    /// <summary>
    /// Reverse lookup used when loading version 2 data. It must stay below the forward table for
    /// the same initialization-order reason.
    /// </summary>
    private static readonly Dictionary<int, ForcePlateDataChannels.V2> ChannelV2ToSerializedChannelIndexInverse = ChannelV2ToSerializedChannelIndex.ToDictionary(v => v.Value, v => v.Key);

    static ForcePlateDataSerializer()
    {
        // Builds the protobuf-net model for the serialization type once, at type initialization,
        // so the first save or load does not pay that cost.
        Serializer.PrepareSerializer<ForcePlateSerializationData>();
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Create/open file and write
    /// </summary>
    public void SaveDataToDisk(
        ForceData fpData,
        string filepath,
        int? overrideSerializationVersion = null)
    {
        // Any failure is logged through the disk-full-aware logger and then rethrown unchanged, so
        // callers still see the original exception.
        try
        {
            using var profiler = DotNetProfiler.Span("ForcePlateDataSerializer.SaveDataToDisk");
            var parentDirectory = Directory.GetParent(filepath);
            // GetParent returns null for a root path such as "C:\", which has no directory to
            // create.
            if (parentDirectory == null)
            {
                throw new InvalidOperationException("Directory does not exist")
                    .AddData(filepath, nameof(filepath));
            }

            // Creates the parent directory and any missing ancestors. Nothing happens if it
            // already exists.
            parentDirectory.Create();

            using var serializeStream = CreateFile(filepath);
            SaveDataToStream(fpData, serializeStream, overrideSerializationVersion);
            // Called after serialization while the stream is still open; the using declaration
            // then disposes it.
            StreamDurability.FlushToDisk(serializeStream);
        }
        catch (Exception ex)
        {
            Log.Model.ErrorUnlessDiskFull(ex, "Serializing of ForceData failed");

            throw;
        }
    }

    public void SaveDataToStream(ForceData fpData, Stream write, int? overrideSerializationVersion = null)
    {
        // The version override is applied after conversion, so it replaces only the
        // SerializationVersion field and leaves the data layout unchanged.
        var serializationData = ConvertToSerializationData(fpData);
        if (overrideSerializationVersion.HasValue)
        {
            serializationData.SerializationVersion = overrideSerializationVersion.Value;
        }
        Serializer.Serialize(write, serializationData);
    }

    public ForceData LoadFromDatFile(string datFilePath)
    {
        ArgumentNullException.ThrowIfNull(datFilePath);
        // The comparison is ordinal and case-sensitive, so "x.DAT" is rejected.
        if (Path.GetExtension(datFilePath) != ".dat")
        {
            throw new ArgumentException("Expected file with .dat extension.")
                .AddData(datFilePath, nameof(datFilePath));
        }

        using var file = File.OpenRead(datFilePath);
        // .dat files are always read with the legacy deserializer, and the reported serialization
        // version is discarded.
        return LoadDataFromStream(file, DataSerializationFormat.V1_BinaryFormatter, out _);
    }

    public ForceData LoadDataFromFile(string filepath, out int serializationVersion)
    {
        ArgumentNullException.ThrowIfNull(filepath);
        if (!File.Exists(filepath))
        {
            throw new FileNotFoundException("File does not exist", filepath);
        }

        using var profiler = DotNetProfiler.Span("ForcePlateDataSerializer.LoadDataFromFile");
        var file = new FileInfo(filepath);
        using var read = file.OpenRead();
        // FileInfo.Extension keeps the original casing, so ".PBUF" falls through to the
        // NotImplementedException case.
        switch (file.Extension)
        {
            case ".dat":
                {
                    return LoadDataFromStream(read, DataSerializationFormat.V1_BinaryFormatter, out serializationVersion);
                }
            case ".pbuf":
                {
                    // If a protobuf read fails, the file length and leading bytes are attached to
                    // the exception's data. The rethrow keeps the original exception and stack
                    // trace.
                    try
                    {
                        return LoadDataFromStream(read, DataSerializationFormat.V2_Protobuf, out serializationVersion);
                    }
                    catch (Exception ex)
                    {
                        string fileLengthBytes = ReadFileLength(file);
                        string firstBytesHex = ReadFirstBytesHex(read);
                        ex.AddData(fileLengthBytes, nameof(fileLengthBytes));
                        ex.AddData(firstBytesHex, nameof(firstBytesHex));
                        throw;
                    }
                }

            default:
                {
                    throw new NotImplementedException("File extension: " + file.Extension);
                }
        }
    }

    /// <summary>
    /// Catches its own errors and returns a marker string, so collecting diagnostics can never
    /// replace the exception being reported.
    /// </summary>
    private static string ReadFileLength(FileInfo file)
    {
        try
        {
            return file.Length.ToString(CultureInfo.InvariantCulture);
        }
        catch (Exception ex)
        {
            return "unavailable: " + ex.GetType().Name;
        }
    }

    private static string ReadFirstBytesHex(FileStream read)
    {
        try
        {
            // The stream is rewound because the failed deserialization left it at an unknown
            // position.
            read.Position = 0;
            Span<byte> firstBytes = stackalloc byte[16];
            // Reads at most 16 bytes and stops early at end of stream without throwing. For
            // example, a 5-byte file yields 10 hex characters.
            var bytesRead = read.ReadAtLeast(firstBytes, 16, throwOnEndOfStream: false);
            var readBytes = firstBytes[..bytesRead];
            return Convert.ToHexString(readBytes);
        }
        catch (Exception ex)
        {
            return "unavailable: " + ex.GetType().Name;
        }
    }

    /// <summary>
    /// The format is chosen by the caller, not detected from the content. Legacy reads always
    /// report serialization version 0, while protobuf reads report the value stored in the data.
    /// </summary>
    public ForceData LoadDataFromStream(Stream read, DataSerializationFormat format, out int serializationVersion)
    {
        switch (format)
        {
            case DataSerializationFormat.V1_BinaryFormatter:
                {
                    serializationVersion = 0;
                    var legacyData = Legacy_ForceplateDataDeserializer.LoadData(read);
                    var forceData = ConvertFromLegacyData(legacyData);

                    return forceData;
                }
            case DataSerializationFormat.V2_Protobuf:
                {
                    var data = Serializer.Deserialize<ForcePlateSerializationData>(read);
                    serializationVersion = data.SerializationVersion;
                    var forceData = ConvertFromSerializationData(data);

                    return forceData;
                }
            default:
                {
                    throw new NotImplementedException("DataSerializationFormat: " + format.ToString());
                }
        }
    }

    private ForcePlateSerializationData ConvertToSerializationData(ForceData fpData)
    {
        switch (fpData.Version)
        {
            // V0 and V1 share the V1 channel table. The actual version is still passed through and
            // stored in the record.
            case ForcePlateDataVersion.V1:
#pragma warning disable CS0612 // Type or member is obsolete -> Just trying to classify with this enum.
            case ForcePlateDataVersion.V0:
#pragma warning restore CS0612
                {
                    return ConvertToSerializationDataFromV1OrOlder(fpData.GetFrames(), fpData.Version, fpData.ForcePlateType, fpData.RotationCcw);
                }
            case ForcePlateDataVersion.V2:
                {
                    // Materialized here because the V2 converter needs Count and enumerates the
                    // frames again.
                    var frames = GetSerializationFramesV2(fpData.GetFrames()).ToList();

                    return ConvertToSerializationDataFromV2(frames, fpData.ForcePlateType, fpData.RotationCcw);
                }
            default:
                {
                    throw new NotImplementedException("Force plate data version: " + fpData.Version.ToString());
                }
        }
    }

    /// <summary>
    /// Reads frame positions 0–2 as forces in newtons and 3–5 as torques in newton-metres, so V2
    /// samples must hold channels in that order. Enumeration is deferred until the caller
    /// materializes it.
    /// </summary>
    private IEnumerable<SerializationForceDataFrameV2> GetSerializationFramesV2(IEnumerable<RawForceSample> frames)
    {
        return frames.Select(
            f => new SerializationForceDataFrameV2(
                    Force.FromNewtons(f[0]),
                    Force.FromNewtons(f[1]),
                    Force.FromNewtons(f[2]),
                    Torque.FromNewtonMeters(f[3]),
                    Torque.FromNewtonMeters(f[4]),
                    Torque.FromNewtonMeters(f[5]),
                    f.Time
                )
        );
    }

    private ForcePlateSerializationData ConvertToSerializationDataFromV2(
        List<SerializationForceDataFrameV2> frames,
        ForcePlateDeviceType forcePlateDeviceType,
        Angle rotationCcw)
    {
        var indicesLookup = ChannelV2ToSerializedChannelIndex;
        var indexFx = indicesLookup[ForcePlateDataChannels.V2.Fx];
        var indexFy = indicesLookup[ForcePlateDataChannels.V2.Fy];
        var indexFz = indicesLookup[ForcePlateDataChannels.V2.Fz];
        var indexMx = indicesLookup[ForcePlateDataChannels.V2.Mx];
        var indexMy = indicesLookup[ForcePlateDataChannels.V2.My];
        var indexMz = indicesLookup[ForcePlateDataChannels.V2.Mz];

        // Each frame becomes a six-entry dictionary keyed by the V2 table. For example, Fx = 10 N
        // is stored as key 0 → 10.0 and Mz = 0.5 N·m as key 5 → 0.5.
        List<ForcePlateSerializationDataSample> samples = frames
            .Select(
                f =>
                {
                    var indexedValues = new Dictionary<int, double>()
                        {
                            { indexFx, f.Fx.Newtons},
                            { indexFy, f.Fy.Newtons},
                            { indexFz, f.Fz.Newtons},
                            { indexMx, f.Mx.NewtonMeters},
                            { indexMy, f.My.NewtonMeters},
                            { indexMz, f.Mz.NewtonMeters}
                        };
                    return new ForcePlateSerializationDataSample(f.Time, indexedValues);
                }

            )
            .ToList();

        // Rotation is truncated to whole degrees by the int cast: 12.7° is stored as 12 and −12.7°
        // as −12. The unit is 0 and the final argument is 1, unlike the V1 path.
        return new ForcePlateSerializationData(
            frames.Count,
            (int)forcePlateDeviceType,
            personWeight: 0,
            0,
            (int)ForcePlateDataVersion.V2,
            (int)rotationCcw.Degrees,
            samples,
            1
        );
    }

    private ForcePlateSerializationData ConvertToSerializationDataFromV1OrOlder(
        IReadOnlyCollection<RawForceSample> rawForceSamples,
        ForcePlateDataVersion version,
        ForcePlateDeviceType forcePlateType,
        Angle rotationCcw)
    {
        // Keys come from the serialized-index table, while values are read from each frame at the
        // channel enum's integer value. Because of this two-table split, the serialized index does
        // not need to equal the in-memory position.
        var indicesLookup = ChannelV1ToSerializedChannelIndex;
        var indexFrontLeftZ = indicesLookup[ForcePlateDataChannels.V1.FrontLeftZ];
        var indexFrontRightZ = indicesLookup[ForcePlateDataChannels.V1.FrontRightZ];
        var indexBackLeftZ = indicesLookup[ForcePlateDataChannels.V1.BackLeftZ];
        var indexBackRightZ = indicesLookup[ForcePlateDataChannels.V1.BackRightZ];
        var indexFrontX = indicesLookup[ForcePlateDataChannels.V1.FrontX];
        var indexBackX = indicesLookup[ForcePlateDataChannels.V1.BackX];
        var indexMiddleY = indicesLookup[ForcePlateDataChannels.V1.MiddleY];


        //The old format has fixed indices with a fixed set of channels
        List<ForcePlateSerializationDataSample> samples = rawForceSamples
             .Select(
                 frame =>
                 {
                     var indexedValues = new Dictionary<int, double>()
                        {
                            { indexFrontLeftZ, frame[(int)ForcePlateDataChannels.V1.FrontLeftZ]},
                            { indexFrontRightZ, frame[(int)ForcePlateDataChannels.V1.FrontRightZ]},
                            { indexBackLeftZ, frame[(int)ForcePlateDataChannels.V1.BackLeftZ]},
                            { indexBackRightZ, frame[(int)ForcePlateDataChannels.V1.BackRightZ]},
                            { indexFrontX, frame[(int)ForcePlateDataChannels.V1.FrontX]},
                            { indexBackX, frame[(int)ForcePlateDataChannels.V1.BackX]},
                            { indexMiddleY, frame[(int)ForcePlateDataChannels.V1.MiddleY]}
                        };
                     return new ForcePlateSerializationDataSample(frame.Time, indexedValues);
                 }
             )
             .ToList();

        // Records the actual version (0 or 1) so that loading picks the V1 inverse table. The unit
        // is the kilogram constant, and rotation is truncated to whole degrees as in the V2 path.
        return new ForcePlateSerializationData(
            rawForceSamples.Count,
            (int)forcePlateType,
            personWeight: 0,
            unit: KilogramUnitEnumValue,
            (int)version,
            (int)rotationCcw.Degrees,
            samples,
            0
        );
    }

    private ForceData ConvertFromSerializationData(ForcePlateSerializationData sData)
    {
        var deviceType = (ForcePlateDeviceType)sData.ForcePlateType;
        // A missing or empty sample list returns an empty recording that still keeps the stored
        // version, device type and rotation, instead of failing.
        if (sData.Samples == null || sData.Samples.Count == 0)
        {
            Log.Model.Warn("No samples in force data.");
            return new ForceData(
                (ForcePlateDataVersion)sData.Version,
                deviceType,
                sData.RotationCcw.Degrees(),
                new List<RawForceSample>());
        }

        var firstFrame = sData.Samples.First();
        var firstFrameChannelIndices = firstFrame.ChannelValues.Keys;

        //Make sure all frames have the same channel indices and the order of them, which is assumed in ChannelValue arrays
        if (sData.Samples.Any(v => !v.ChannelValues.Keys.SequenceEqual(firstFrameChannelIndices)))
        {
            // Key order matters as well as key set, because the values of every frame are later
            // paired with the indices taken from the first frame by position.
            throw new ArgumentException("Serialized force data has channel indices that vary, this is not supported");
        }

        // Each serialized key is translated to a channel index using the table for the stored
        // version. An unknown version throws, and a key missing from the table fails the lookup.
        var channelIndices = firstFrameChannelIndices
            .Select(v => GetChannelIndexFromSerializedChannelIndex(v, sData.Version))
            .ToArray();

        // Computed once from the first frame's indices and shared by all frames, which is only
        // valid because the key sequences were checked to be equal.
        var indicesLookup = RawForceSample.CalculateIndicesLookup(channelIndices);


        var frames = new RawForceSample[sData.Samples.Count];
        for (var index = 0; index < sData.Samples.Count; index++)
        {
            var frame = sData.Samples[index];
            //The array given to the RawForceSample constructor needs to be ordered so that the third element has ChannelIndex == 2 etc
            var channelValues = frame.ChannelValues.Values.Select(v => (float)v).ToArray();
            var rawForceFrame = new RawForceSample(channelIndices, indicesLookup, channelValues, frame.Time);
            frames[index] = rawForceFrame;
        }

        // Casting the stored int version to the enum is unchecked; any value that reached this
        // point has already passed the version switch.
        var forceData = new ForceData(
            (ForcePlateDataVersion)sData.Version,
            deviceType,
            sData.RotationCcw.Degrees(), //Old files will give 0 since it has not been stored in them
            frames
        );

        return forceData;
    }

    /// <summary>
    /// Versions 0 and 1 share the V1 table and version 2 uses the V2 table. For example, key 2
    /// under version 1 maps to BackLeftZ, and key 2 under version 2 maps to Fz.
    /// </summary>
    private int GetChannelIndexFromSerializedChannelIndex(int serializedChannelIndex, int forcePlateDataVersion)
    {
        switch (forcePlateDataVersion)
        {
            case 0:
            case 1:
                return (int)ChannelV1ToSerializedChannelIndexInverse[serializedChannelIndex];
            case 2:
                return (int)ChannelV2ToSerializedChannelIndexInverse[serializedChannelIndex];
            default:
                throw new NotImplementedException("Force plate data version: " + forcePlateDataVersion.ToString());
        }
    }

    private static ForceData ConvertFromLegacyData(LegacyV1_ForcePlateData data)
    {
        // Rotation is always zero for legacy recordings, which are always tagged as V0.
        var rotationCcw = 0.Degrees();
        var forcePlateType = (ForcePlateDeviceType)data.ForcePlateType;

        List<RawForceSample> rawForceSamples = [];
        if (data.ChannelData != null)
        {
            // Per-channel time series are combined into frames by time. With the Skip strategy,
            // incomplete frames are left to the muxer. A null ChannelData yields an empty
            // recording.
            SamplingMuxing.MultiChannelFrameMuxer<TimeSample<float>> muxer = new();
            foreach (var channelKeyValue in data.ChannelData)
            {
                // Each dictionary key becomes a muxer channel id, and the key's values are
                // converted to float time samples.
                muxer.EnqueueChannelSamples(channelKeyValue.Key, channelKeyValue.Value.Select(dataInfo => new TimeSample<float>(dataInfo.Time, (float)dataInfo.Value)));
            }

            var frames = muxer.Mux(missingFrameStrategy: SamplingMuxing.MissingFrameMuxStrategy.Skip);
            // Each muxed frame keeps its channel indices and data in matching order, so entry i of
            // the index array labels entry i of the value array.
            var rawForceFrames = frames.Select(s => new RawForceSample(
                    [.. s.ChannelIndices],
                    [.. s.ChannelSamples.Select(v => v.Data)],
                    s.Time
                ))
                .ToList();

            rawForceSamples.AddRange(rawForceFrames);
        }

        return new ForceData(ForcePlateDataVersion.V0, forcePlateType, rotationCcw, rawForceSamples);
    }
}
