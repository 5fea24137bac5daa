/*
 * Saves pressure pad recordings as protocol buffer files, loads them back, and also reads older
 * legacy files. Saving flattens each sample's 2D grid into a row-major array inside
 * PressureDataSerializationData. Grid size, cell spacing, unit and scale are taken from the first
 * sample, the data is stamped with version 4 and written through protobuf-net, and SaveDataToDisk
 * then forces the bytes to disk. Loading picks a path by file extension and rebuilds each grid
 * from the stored Rows and Columns. Each sample then passes through a converter chosen by pad
 * identifier, stored version and handedness, and the filter settings are restored. Baseline
 * settings are never stored, so they always load as none.
 */
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.Services.Files.FileStorage.LegacyDeserializers;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Profiling;
using ProtoBuf;
using System.Runtime.Serialization;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MotionCatalyst.Logging;
using UnitsNet.Units;

namespace MelraLin.MotionCatalyst.Services.Files.FileStorage.PressurePad;

/// <summary>
/// Wire layout of a pressure file. The ProtoMember numbers identify fields in files already
/// written, so existing numbers must stay unchanged when members are added.
/// </summary>
[ProtoContract]
internal sealed class PressureDataSerializationData
{
    /// <summary>
    /// Each entry holds one frame flattened row-major; the grid shape is stored only once, in Rows
    /// and Columns.
    /// </summary>
    [ProtoMember(1)] public List<PressureDataSerializationDataSample> Samples = [];

    [ProtoMember(2)] public int Rows;
    [ProtoMember(3)] public int Columns;
    [ProtoMember(4)] public double CellSpacingMetersX;
    [ProtoMember(5)] public double CellSpacingMetersY;
    [ProtoMember(6)] public int NoiseFilterType; //PressureDataNoiseFilter
    [ProtoMember(7)] public double[]? NoiseFilterParameters;
    /// <summary>
    /// Written as CurrentSerializationVersion and passed to the converter lookup on load; files
    /// with a higher number are rejected.
    /// </summary>
    [ProtoMember(8)] public int SerializationVersion;
    [ProtoMember(9)] public bool Flip;
    [ProtoMember(10)] public bool Mirror;

    /// <summary>
    /// Integer code produced by PressureUnitSerializationHelper, not a UnitsNet enum value.
    /// </summary>
    [ProtoMember(11)] public int Unit;

    [ProtoMember(12)] public double Scale;
    /// <summary>
    /// <see langword="null"/> when none of the <see cref="Samples"/> data was
    /// saved. Then the default from the respective `PressurePadVersion` is applied.
    /// </summary>
    [ProtoMember(13)]
    [OptionalField(VersionAdded = 3)]
    public int? ThresholdFilterType;
    /// <summary>
    /// Saving writes exactly one element, the threshold, and loading reads only the first element.
    /// </summary>
    [ProtoMember(14)]
    [OptionalField(VersionAdded = 3)]
    public double[]? ThresholdFilterValues;
}

[ProtoContract]
internal sealed class PressureDataSerializationDataSample
{
    [ProtoMember(1)] public double[] Data = [];
    [ProtoMember(2)] public TimeSpan TimeStamp;
}

public static class PressureDataSerializer
{
    /// <summary>
    /// Builds the protobuf-net model for the file layout once, before the class is first used.
    /// </summary>
    static PressureDataSerializer()
    {
        Serializer.PrepareSerializer<PressureDataSerializationData>();
    }

    private const int CurrentSerializationVersion = 4;

    /// <summary>
    /// The default stream source for <see cref="SaveDataToDisk"/>:
    /// <see cref="File.Create(string)"/>.
    /// </summary>
    internal static readonly Func<string, Stream> OpenWriteDefault = File.Create;

    /// <summary>
    /// openWrite lets callers substitute the output stream; when it is null, the default creates or
    /// overwrites the file.
    /// </summary>
    public static void SaveDataToDisk(PressureData fpData, string filepath,
        Func<string, Stream>? openWrite = null)
    {
        try
        {
            using var span = DotNetProfiler.Span("PressureDataSerializer.SaveDataToDisk");

            // Directory.GetParent returns null for a root path, which is turned into an
            // InvalidOperationException that carries the path.
            var directory = Directory.GetParent(filepath)
                            ?? throw new InvalidOperationException("Directory does not exist")
                                .AddData(filepath, nameof(filepath));
            // Creates any missing parent folders, so writing into a session folder that does not
            // exist yet works.
            directory.Create();

            using var file = (openWrite ?? OpenWriteDefault)(filepath);
            // The flush below must run while the stream is still open; the using declaration
            // disposes the stream only at the end of the try block.
            SaveDataToStream(fpData, file);

            // Push the finished file to physical media (see StreamDurability).
            StreamDurability.FlushToDisk(file);
        }
        catch (Exception e)
        {
            // Any failure is logged as a warning and then rethrown, so callers still receive the
            // exception.
            Log.Model.Warn(e, (StringIfNotFormattableStringAdapter)"Serializing of PressureData failed");

            throw;
        }
    }

    public static void SaveDataToStream(PressureData fpData, Stream write)
    {
        var serializationData = ConvertToSerializationData(fpData);
        Serializer.Serialize(write, serializationData);
    }

    private static PressureDataSerializationData ConvertToSerializationData(PressureData fpData)
    {
        var serializationData = new PressureDataSerializationData { Samples = [] };

        foreach (var sample in fpData.Samples)
        {
            // Example: a 2 by 3 grid flattens to six values, and cell [1,2] lands at index 1*3+2 =
            // 5.
            var data = new double[sample.Data.GetLength(0) * sample.Data.GetLength(1)];

            var rows = sample.Data.GetLength(0);
            var columns = sample.Data.GetLength(1);
            for (var y = 0; y < rows; y++)
            {
                for (var x = 0; x < columns; x++)
                {
                    data[(y * columns) + x] = sample.Data[y, x];
                }
            }

            serializationData.Samples.Add(new PressureDataSerializationDataSample
            {
                Data = data,
                TimeStamp = sample.Time
            });
        }

        // Grid shape, spacing, unit and scale come from the first sample only, so the format
        // relies on every sample sharing them. With no samples these fields stay at zero.
        if (fpData.Samples.Count > 0)
        {
            serializationData.Rows = fpData.Samples[0].Rows;
            serializationData.Columns = fpData.Samples[0].Columns;
            serializationData.CellSpacingMetersY = fpData.Samples[0].CellSpacing.Y.Meters;
            serializationData.CellSpacingMetersX = fpData.Samples[0].CellSpacing.X.Meters;
            serializationData.CellSpacingMetersY = fpData.Samples[0].CellSpacing.Y.Meters;
            serializationData.Unit = PressureUnitSerializationHelper
                .UnitsNetPressureToSerializedPressureUnitInt(fpData.Samples[0].Unit);
            serializationData.Scale = fpData.Samples[0].Scale;
        }

        serializationData.NoiseFilterType = (int)fpData.FilterConfig.NoiseFilter.FilterType;
        serializationData.NoiseFilterParameters = fpData.FilterConfig.NoiseFilter.FilterParameters;

        serializationData.ThresholdFilterType = (int)fpData.FilterConfig.ThresholdFilter.FilterType;
        // The single threshold value is wrapped in a one-element array to fill the repeated field.
        serializationData.ThresholdFilterValues = [fpData.FilterConfig.ThresholdFilter.Threshold];

        serializationData.Flip = fpData.Flip;
        serializationData.Mirror = fpData.Mirror;

        serializationData.SerializationVersion = CurrentSerializationVersion;

        // baseline values are never saved to file, because they are transient

        return serializationData;
    }

    /// <summary>
    /// Returns null when the file is missing or when loading throws; both cases are logged rather
    /// than thrown. Only a null path throws.
    /// </summary>
    public static PressureData? LoadDataFromFile(string filepath, bool dataIsLeftHanded,
        PressurePadIdentifier pressurePadIdentifier, PressurePadVersion pressurePadVersion)
    {
        ArgumentNullException.ThrowIfNull(filepath, nameof(filepath));

        if (!File.Exists(filepath))
        {
            Log.Model.Warn("Deserialization of file failed. File does not exist");
            return null;
        }

        try
        {
            using var span = DotNetProfiler.Span("PressureDataSerializer.LoadDataFromFile");

            var fileInfo = new FileInfo(filepath);
            using var file = fileInfo.OpenRead();

            // The extension match is exact and case-sensitive. Any other extension throws, and the
            // catch below turns that into a logged null result.
            var loadData = fileInfo.Extension switch
            {
                ".dat" => ConvertFromLegacyData(
                    Legacy_PressureDataDeserializer.LoadData(file),
                    pressurePadIdentifier),
                ".pbuf" => LoadDataFromStream(
                    file,
                    false,
                    dataIsLeftHanded,
                    pressurePadIdentifier,
                    pressurePadVersion),
                _ => throw new ArgumentOutOfRangeException("PressureData file extension is not supported (" +
                                                           fileInfo.Extension + ")"),
            };

            return loadData;
        }
        catch (Exception e)
        {
            Log.Model.Error(e, (StringIfNotFormattableStringAdapter)("Deserialization of file: " + filepath + " failed"));
        }

        return null;
    }

    /// <summary>
    /// Loads <see cref="PressureData"/> from a stream
    /// </summary>
    /// <param name="read">The stream to read</param>
    /// <param name="legacy">Whether the data is legacy data</param>
    public static PressureData? LoadDataFromStream(Stream read, bool legacy, bool dataIsLeftHanded,
        PressurePadIdentifier pressurePadIdentifier, PressurePadVersion pressurePadVersion)
    {
        // Legacy streams skip the protobuf path and the version and threshold handling below.
        if (legacy)
        {
            return ConvertFromLegacyData(Legacy_PressureDataDeserializer.LoadData(read), pressurePadIdentifier);
        }

        var deserializedProperties = Serializer.Deserialize<PressureDataSerializationData>(read);
        return ConvertFromSerializationData(deserializedProperties, dataIsLeftHanded, pressurePadIdentifier, pressurePadVersion);
    }

    /// <summary>
    /// Converts serialized pressure forcePlateData into the actual <see cref="PressureData"/>.
    /// </summary>
    private static PressureData? ConvertFromSerializationData(PressureDataSerializationData loadData,
        bool dataIsLeftHanded, PressurePadIdentifier pressurePadIdentifier, PressurePadVersion pressurePadVersion)
    {
        // Refuses files newer than this code; older versions are handled by the converter chosen
        // next.
        if (loadData.SerializationVersion > CurrentSerializationVersion)
            throw new NotSupportedException("Pressure data version is not supported")
                .AddData(loadData.SerializationVersion, nameof(loadData.SerializationVersion));

        // The returned function is applied to every sample, so any changes for this pad, version
        // and handedness happen per sample.
        var converterAlgorithms = PressureDataSerializerConverter.GetConverterAlgorithms(pressurePadIdentifier,
            loadData.SerializationVersion, dataIsLeftHanded);

        List<PressureSample> samples = [];

        foreach (var sample in loadData.Samples)
        {
            // Rows and Columns from the file shape every sample, reversing the row-major
            // flattening done when saving.
            var data = new int[loadData.Rows, loadData.Columns];

            var rows = loadData.Rows;
            var columns = loadData.Columns;
            for (var y = 0; y < rows; y++)
            {
                for (var x = 0; x < columns; x++)
                {
                    // Stored doubles are cast to int, which drops any fractional part.
                    data[y, x] = (int)sample.Data[(y * columns) + x];
                }
            }

            var cellSpacing = Length2d.FromMeters(loadData.CellSpacingMetersX, loadData.CellSpacingMetersY);

            var pressureSample = new PressureSample(
                data,
                cellSpacing,
                PressureUnitSerializationHelper.SerializedPressureUnitToUnitsNetPressure(loadData.Unit),
                loadData.Scale,
                sample.TimeStamp);

            samples.Add(converterAlgorithms(pressureSample));
        }

        var noiseFilterConfig = new PressureNoiseFilterConfig((PressureNoiseFilterTypeEnum)loadData.NoiseFilterType,
            loadData.NoiseFilterParameters!);

        // Threshold choice: a file without the field, given a known pad version, takes that
        // version's default. A file with a nonzero type and at least one value uses the first
        // value. Anything else leaves no threshold filter.
        var thresholdFilterConfig = PressureThresholdFilterConfig.None;
        if (!loadData.ThresholdFilterType.HasValue && pressurePadVersion is not null)
            thresholdFilterConfig = pressurePadVersion.DefaultFilterConfig.ThresholdFilter; // Default from pressure pad version

        else if (loadData.ThresholdFilterType is not null and not default(int) && loadData is not null &&
                 loadData.ThresholdFilterValues is not null && loadData.ThresholdFilterValues.Length >= 1)
        {
            if (loadData.ThresholdFilterType.HasValue)
                thresholdFilterConfig =
                    new PressureThresholdFilterConfig((PressureThresholdFilterTypeEnum) loadData
                        .ThresholdFilterType.Value,
                        loadData.ThresholdFilterValues[0]);
        }

        // Baseline is always none because it is never written to file.
        var filterConfig = new PressureFilterConfig(
            BaselineConfig.None,
            noiseFilterConfig,
            thresholdFilterConfig);

        var pressureData = new PressureData(samples,
            filterConfig,
            loadData.Flip,
            loadData.Mirror);

        return pressureData;
    }

    private static PressureData? ConvertFromLegacyData(LegacyV1_PressureData loadData,
        PressurePadIdentifier pressurePadIdentifier)
    {
        // Legacy data uses version 0 and is never treated as left-handed.
        var converterAlgorithms =
            PressureDataSerializerConverter.GetConverterAlgorithms(pressurePadIdentifier, 0, false);
        List<PressureSample> samples = [];

        foreach (var sample in loadData.Samples)
        {
            var length2d =
                Length2d.FromMeters(sample.CellSpacingMetersX, sample.CellSpacingMetersY);
            // Legacy files carry no unit or scale, so every sample gets kilopound-force per square
            // inch and a scale of 1.0. Cell spacing is read per sample.
            var pressureSample = new PressureSample(sample.Data, length2d, PressureUnit.KilopoundForcePerSquareInch, 1.0, sample.TimeStamp);
            samples.Add(converterAlgorithms(pressureSample));
        }
        
        var filterConfig = new PressureFilterConfig(
            new PressureNoiseFilterConfig((PressureNoiseFilterTypeEnum)loadData.FilterType, loadData.FilterParameters!));
        
        // Legacy files have no flip or mirror flags, so both are set to false.
        var data = new PressureData(
            samples,
            filterConfig,
            false,
            false);

        return data;
    }

    /// <summary>
    /// Load the first sample from a .dat file.  This tells us the size of the data.
    /// </summary>
    public static PressureData? LoadFromDatFile(string datFilePath)
    {
        ArgumentNullException.ThrowIfNull(datFilePath);

        // The extension must be exactly '.dat'; otherwise an ArgumentException carrying the path
        // is thrown before the file is opened.
        if (Path.GetExtension(datFilePath) != ".dat")
        {
            throw new ArgumentException("Expected file with .dat extension.")
                .AddData(datFilePath, nameof(datFilePath));
        }

        using var file = File.OpenRead(datFilePath);
        // Passes no pad identifier to the converter lookup. Unlike LoadDataFromFile, read errors
        // here propagate to the caller.
        return ConvertFromLegacyData(Legacy_PressureDataDeserializer.LoadData(file), null);
    }
}
