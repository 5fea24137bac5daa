/*
 * Writes pressure recordings to protobuf files and reads them back, and also reads older .dat
 * files through the legacy deserializer. Saving flattens each sample's 2D matrix row by row into
 * doubles and takes the grid size, spacing, unit and scale from the first sample. It also stores
 * the filter settings, flip and mirror flags, and the current version number. Loading dispatches
 * on the file extension, rebuilds the matrices, and passes each sample through a converter chosen
 * from the pad identifier, stored version and handedness. It fills filter fields that older files
 * lack from defaults. The file-level methods catch and log failures; the stream-level methods let
 * exceptions propagate to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers;
using MotionCatalyst.Logging;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Profiling;
using UnitsNet.Units;

namespace TelnoRen.Model.Persistence.FileStorage.PressurePad;

public static class PressureDataSerializer
{
    /// <summary>
    /// Written into every saved file. The loader rejects files whose version is higher than this,
    /// so bump it together with any change to the stored layout or its meaning.
    /// </summary>
    private const int CurrentSerializationVersion = 4;

    static PressureDataSerializer()
    {
        // Runs once, before first use of the class, so the protobuf-net contract is prepared
        // before the first save or load.
        Serializer.PrepareSerializer<PressureDataSerializationData>();
    }

    public static void SaveDataToDisk(PressureData fpData, string filepath)
    {
        // Any failure, including an unwritable path, is only logged as a warning. The caller gets
        // no exception and no return value telling it the save failed.
        try
        {
            using var span = DotNetProfiler.Span($"{nameof(PressureDataSerializer)}.{nameof(SaveDataToDisk)}");
            var directoryForSave = Directory.GetParent(filepath);
            directoryForSave?.Create();
            if (directoryForSave == null)
                throw new InvalidOperationException("Directory does not exist").AddData(filepath);

            // File.Create truncates an existing file, so saving to the same path replaces the
            // earlier recording.
            using var stream = File.Create(filepath);
            SaveDataToStream(fpData, stream);
        }
        catch (Exception e)
        {
            Log.Model.Warn(e, "Serializing of PressureData failed");
        }
    }

    public static void SaveDataToStream(PressureData fpData, Stream write)
    {
        var dataStruct = ConvertToSerializationData(fpData);
        Serializer.Serialize(write, dataStruct);
    }

    private static PressureDataSerializationData ConvertToSerializationData(PressureData fpData)
    {
        var pressureDataSerializationData = new PressureDataSerializationData();

        pressureDataSerializationData.Samples = new List<PressureDataSerializationDataSample>();

        foreach (var sample in fpData.Samples)
        {
            // Row-major flattening. For a 2×3 matrix, element [1,2] goes to index 1*3+2 = 5.
            // ConvertFromSerializationData reverses this with the same formula.
            var temp = new double[sample.Data.GetLength(0)*
                                  sample.Data.GetLength(1)];
            var rows = sample.Data.GetLength(0);
            var cols = sample.Data.GetLength(1);
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    temp[i*cols + j] = sample.Data[i, j];
                }
            }

            var dataSample = new PressureDataSerializationDataSample();
            dataSample.Data = temp;
            dataSample.TimeStamp = sample.Time;
            
            pressureDataSerializationData.Samples.Add(dataSample);
        }
        
        // Grid and unit fields are taken from the first sample only, so all samples are assumed to
        // share them. With no samples these fields keep their defaults (0 rows and columns, zero
        // spacing and scale).
        if (fpData.Samples.Count > 0)
        {
            pressureDataSerializationData.Rows = fpData.Samples[0].Rows;
            pressureDataSerializationData.Columns = fpData.Samples[0].Columns;
            pressureDataSerializationData.CellSpacingMetersY = fpData.Samples[0].CellSpacing.Y.Meters;
            pressureDataSerializationData.CellSpacingMetersX = fpData.Samples[0].CellSpacing.X.Meters;
            pressureDataSerializationData.CellSpacingMetersY = fpData.Samples[0].CellSpacing.Y.Meters;
            pressureDataSerializationData.Unit = PressureUnitSerializationHelper.UnitsNetPressureToSerializedPressureUnitInt(fpData.Samples[0].Unit);
            pressureDataSerializationData.Scale = fpData.Samples[0].Scale;
        }

        // Enum values are stored as ints, so reordering or renumbering the filter enums would
        // change how existing files are read.
        pressureDataSerializationData.NoiseFilterType = (int) fpData.FilterConfig.NoiseFilter.FilterType;
        pressureDataSerializationData.NoiseFilterParameters = fpData.FilterConfig.NoiseFilter.FilterParameters;
        pressureDataSerializationData.ThresholdFilterType = (int)fpData.FilterConfig.ThresholdFilter.FilterType;
        // Only one threshold value is saved, as a one-element array; the loader reads back element
        // 0.
        pressureDataSerializationData.ThresholdFilterValues = [fpData.FilterConfig.ThresholdFilter.Threshold];
        pressureDataSerializationData.Flip = fpData.Flip;
        pressureDataSerializationData.Mirror = fpData.Mirror;
        pressureDataSerializationData.SerializationVersion = CurrentSerializationVersion;

        return pressureDataSerializationData;

    }

    public static PressureData? LoadDataFromFile(string? filepath, bool dataIsLeftHanded, PressurePadIdentifier? pressurePadIdentifier, PressurePadVersion? pressurePadVersion)
    {
        ArgumentNullException.ThrowIfNull(filepath, nameof(filepath));
        // A missing file is treated like a failed load: a warning is logged and null is returned,
        // without an exception.
        if (!File.Exists(filepath))
        {
            Log.Model.Warn("Deserialization of file failed. File does not exist");
            return null;
        }

        try
        {
            using var span = DotNetProfiler.Span($"{nameof(PressureDataSerializer)}.{nameof(LoadDataFromFile)}");
            var file = new FileInfo(filepath);
            using var read = file.OpenRead();

            // Extensions are matched exactly, so the comparison is case-sensitive. The .dat path
            // ignores handedness and pad version. Any other extension throws inside the try, is
            // logged as an error, and gives null.
            return file.Extension switch
            {
                ".dat" => ConvertFromLegacyData(Legacy_PressureDataDeserializer.LoadData(read), pressurePadIdentifier),
                ".pbuf" => LoadDataFromStream(read, legacy: false, dataIsLeftHanded, pressurePadIdentifier, pressurePadVersion),
                _ => throw new ArgumentOutOfRangeException("PressureData file extension is not supported (" + file.Extension + ")")
            };
        }
        catch (Exception e)
        {
            // This catch also receives the version error thrown by ConvertFromSerializationData,
            // so callers of this method see only null for a file that is too new.
            Log.Model.Error(e, "Deserialization of file: " + filepath + " failed");   
        }
        return null;
    }

    public static PressureData LoadDataFromStream(Stream read, bool legacy, bool dataIsLeftHanded, PressurePadIdentifier? pressurePadIdentifier, PressurePadVersion? pressurePadVersion)
    {
        // With legacy set, the stream is read by the old deserializer and handedness and pad
        // version are ignored, as in the .dat branch above.
        if (legacy)
        {
            return ConvertFromLegacyData(Legacy_PressureDataDeserializer.LoadData(read), pressurePadIdentifier);
        }
        
        var loadData = Serializer.Deserialize<PressureDataSerializationData>(read);
        return ConvertFromSerializationData(loadData, dataIsLeftHanded, pressurePadIdentifier, pressurePadVersion);
    }

    private static PressureData ConvertFromSerializationData(PressureDataSerializationData loadData, bool dataIsLeftHanded, PressurePadIdentifier? pressurePadIdentifier, PressurePadVersion? pressurePadVersion)
    {
        // Older versions are accepted and adjusted by the converter chosen below; only newer
        // versions are refused.
        if (loadData.SerializationVersion > CurrentSerializationVersion)
        {
            throw new NotSupportedException("Pressure data version is not supported").AddData(loadData.SerializationVersion);
        }

        // The stored version and handedness select how each sample is transformed, so files from
        // different versions end up in the same orientation or scale.
        Func<PressureSample, PressureSample> converter =
            PressureDataSerializerConverter.GetConverterAlgorithms(pressurePadIdentifier, loadData.SerializationVersion,
                dataIsLeftHanded);

        var samples = new List<PressureSample>();
        foreach (var loadedSample in loadData.Samples)
        {
            // Inverse of the save flattening: index i*cols + j goes back to [i,j]. Casting to int
            // drops any fractional part of the stored double.
            var dataMatrix = new int[loadData.Rows, loadData.Columns];
            var rows = loadData.Rows;
            var cols = loadData.Columns;
            for (var i = 0; i < rows; i++)
            {
                for (var j = 0; j < cols; j++)
                {
                    dataMatrix[i,j] = (int)loadedSample.Data[i*cols + j];
                }
            }

            // One spacing for all samples, read from the header, matching how the saver took it
            // from the first sample.
            var cellSpacing = Length2d.FromMeters(loadData.CellSpacingMetersX, loadData.CellSpacingMetersY);

            var sample = new PressureSample(dataMatrix, 
                                            cellSpacing,
                                            PressureUnitSerializationHelper.SerializedPressureUnitToUnitsNetPressure(loadData.Unit),
                                            loadData.Scale,
                                            loadedSample.TimeStamp);
            
            samples.Add(converter(sample));
        }

        var noiseFilterConfig = new PressureNoiseFilterConfig(
            (PressureNoiseFilterTypeEnum)loadData.NoiseFilterType, loadData.NoiseFilterParameters);
        
        // Handle Optional fields with default value from pressurePadVersion
        var thresholdFilterConfig = PressureThresholdFilterConfig.None;
        // If a file has no threshold field at all (ThresholdFilterType is null) and a pad version
        // is given, that version's default threshold is used. A non-zero type with at least one
        // value builds a filter from the first value. Type 0, no values, or null with no pad
        // version all leave None.
        if (!loadData.ThresholdFilterType.HasValue && pressurePadVersion != null)
        {   
            thresholdFilterConfig = pressurePadVersion.DefaultFilterConfig.ThresholdFilter;
        }
        else if (loadData.ThresholdFilterType is not (0 or null) && loadData?.ThresholdFilterValues is { Length: >0 })
        {
            if (loadData.ThresholdFilterType is not null)
            {
                thresholdFilterConfig = new PressureThresholdFilterConfig(
                    (PressureThresholdFilterTypeEnum)loadData.ThresholdFilterType, loadData.ThresholdFilterValues[0]);
            }
        }
        
        // No baseline setting is stored in the file, so loaded data always starts with no
        // baseline.
        var pressureFilterConfig = new PressureFilterConfig(BaselineConfig.None, noiseFilterConfig, thresholdFilterConfig);
        
        return new PressureData(samples, pressureFilterConfig, loadData.Flip, loadData.Mirror);

    }

    private static PressureData ConvertFromLegacyData(LegacyV1_PressureData loadData, PressurePadIdentifier? pressurePadIdentifier)
    {
        // Legacy data has no version or handedness stored, so version 0 and right-handed are
        // passed to pick the converter.
        Func<PressureSample, PressureSample> converter =
            PressureDataSerializerConverter.GetConverterAlgorithms(pressurePadIdentifier, 0,  false);

        var samples = new List<PressureSample>();
        foreach (var loadedSample in loadData.Samples)
        {
            var cellSpacing = Length2d.FromMeters(loadedSample.CellSpacingMetersX, loadedSample.CellSpacingMetersY);
            // Legacy files store no unit or scale, so each sample is given pounds per square inch
            // and a scale of 1.0.
            var sample = new PressureSample(loadedSample.Data, 
                                            cellSpacing,
                                            UnitsNet.Units.PressureUnit.PoundForcePerSquareInch,
                                            1.0,
                                            loadedSample.TimeStamp);
            samples.Add(converter(sample));
        }

        // Only the noise filter exists in legacy files, and flip and mirror are both set to false
        // below.
        var filterConfig = new PressureFilterConfig(new PressureNoiseFilterConfig((PressureNoiseFilterTypeEnum)loadData.FilterType, loadData.FilterParameters));
        return new PressureData(samples, filterConfig, false, false);
     }
    
    /// <summary>
    /// Loads pressure data stored in the legacy .dat format.
    /// </summary>
    public static PressureData? LoadFromDatFile(string? datFilePath)
    {
        ArgumentNullException.ThrowIfNull(datFilePath, nameof(datFilePath));
        // Exact comparison, so a ".DAT" extension is rejected with ArgumentException. Unlike
        // LoadDataFromFile, errors here are not caught.
        if (Path.GetExtension(datFilePath) != ".dat")
        {
            throw new ArgumentException("Expected file with .dat extension.").AddData(datFilePath);
        }

        using var fileStream = File.OpenRead(datFilePath);

        return ConvertFromLegacyData(Legacy_PressureDataDeserializer.LoadData(fileStream), pressurePadIdentifier:null);
    }
}
