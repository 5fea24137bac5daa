/*
 * Decodes a pressure recording stream in the .NET binary format into LegacyV1_PressureData. Filter
 * type and filter parameters are optional private fields that fall back to 0 and null. The
 * "_pressureSamples" list is required, and its "_items" array is read. Each non-null entry becomes
 * a LegacyV1_PressureSample built from the backing fields of its auto-properties.
 */
using System.Reflection;
using BinaryFormatDataStructure;
using MelraLin.MotionCatalyst.Services.Files.FileStorage.LegacyDeserializers.Helpers;

namespace MelraLin.MotionCatalyst.Services.Files.FileStorage.LegacyDeserializers;

public static class Legacy_PressureDataDeserializer
{
    public static LegacyV1_PressureData LoadData(Stream stream)
    {
        var objectDict = NrbfHelpers.GetMembers(NRBFReader.ReadStream(stream));
        
        // A missing filter field is not an error; 0 is cast below to the enum's zero value.
        var filterType = NrbfHelpers.TryGetBackingFieldValue<int>(objectDict, "_filterType", out var ft, MemberTypes.Field) ? ft : 0;
        // When the field is absent, FilterParameters becomes null, replacing the record's
        // empty-array default.
        var filterParameters = NrbfHelpers.TryGetBackingFieldValue<double[]>(objectDict, "_filterParameters", out var fp, MemberTypes.Field) ? fp : null;
        
        // GetBackingFieldValue throws KeyNotFoundException if _pressureSamples is missing.
        // InspectCollection at depth 1 returns the list's "_items" array.
        var pressureSampleSource = (object[]?)NrbfHelpers.InspectCollection(NrbfHelpers.GetBackingFieldValue<object>(objectDict, "_pressureSamples", MemberTypes.Field), targetDepth: 1, currentDepth: 0, itemsKeyFilter: [ "_items" ]);
        
        var pressureSamples = new List<LegacyV1_PressureSample>();
        if (pressureSampleSource != null)
        {
            foreach (var pressureSample in pressureSampleSource)
            {
                // A list's backing array can hold unused null slots past its count, and this check
                // skips them.
                if (pressureSample != null)
                {
                    var pressureSamplesDict = NrbfHelpers.GetMembers(pressureSample);
                    var sample = new LegacyV1_PressureSample()
                    {
                        CellSpacingMetersX = NrbfHelpers.GetBackingFieldValue<double>(pressureSamplesDict, "CellSpacingMetersX"),
                        CellSpacingMetersY = NrbfHelpers.GetBackingFieldValue<double>(pressureSamplesDict, "CellSpacingMetersY"),
                        TimeStamp = NrbfHelpers.GetBackingFieldValue<TimeSpan>(pressureSamplesDict, "TimeStamp"),
                        Data = NrbfHelpers.GetBackingFieldValue<int[,]>(pressureSamplesDict, "Data")
                    };

                    pressureSamples.Add(sample);
                }
            }
        }

        return new LegacyV1_PressureData()
        {
            FilterType = (LegacyV1_PressureDataFilterType)filterType,
            FilterParameters = filterParameters,
            Samples = pressureSamples,
        };
    }
}
