/*
 * Rebuilds pressure data from a legacy binary-formatter stream parsed by NRBFReader, reading the
 * private fields of the root object. The filter type and filter parameters are optional and
 * default to 0 and null. The sample list is required. Each non-null element of the list's backing
 * array becomes a sample built from its property backing fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BinaryFormatDataStructure;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers.Helpers;

namespace TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers;

public static class Legacy_PressureDataDeserializer
{
    /// <summary>
    /// Loads a pressure data file created using the original serialization code.
    /// </summary>
    public static LegacyV1_PressureData LoadData(Stream stream)
    {
        var members = NrbfHelpers.GetMembers(NRBFReader.ReadStream(stream));

        var filterType = NrbfHelpers.TryGetBackingFieldValue<int>(members, "_filterType", out var _filterType, System.Reflection.MemberTypes.Field)
            ? _filterType
            : 0;

        var filterParameters = NrbfHelpers.TryGetBackingFieldValue<double[]?>(members, "_filterParameters", out var _filterParameters, System.Reflection.MemberTypes.Field)
            ? _filterParameters
            : null;

        // Throws KeyNotFoundException if the stream has no _pressureSamples field.
        var _pressureSamples = NrbfHelpers.GetBackingFieldValue<object>(members, "_pressureSamples", System.Reflection.MemberTypes.Field);
        // Depth 1 with ["_items"] returns the list's backing array.
        var pressureSamples = (object[]) NrbfHelpers.InspectCollection(_pressureSamples, 1, 0, ["_items"])!;

        var samples = new List<LegacyV1_PressureSample>();
        foreach (var obj in pressureSamples)
        {
            // A list's backing array can be longer than its count, which leaves null slots; these
            // are skipped rather than parsed.
            if (obj != null)
            {
                var sampleMembers = NrbfHelpers.GetMembers(obj);
                var sample = new LegacyV1_PressureSample
                {
                    CellSpacingMetersX = NrbfHelpers.GetBackingFieldValue<double>(sampleMembers, nameof(LegacyV1_PressureSample.CellSpacingMetersX)),
                    CellSpacingMetersY = NrbfHelpers.GetBackingFieldValue<double>(sampleMembers, nameof(LegacyV1_PressureSample.CellSpacingMetersY)),
                    TimeStamp = NrbfHelpers.GetBackingFieldValue<TimeSpan>(sampleMembers, nameof(LegacyV1_PressureSample.TimeStamp)),
                    Data = NrbfHelpers.GetBackingFieldValue<int[,]>(sampleMembers, nameof(LegacyV1_PressureSample.Data))
                };

                samples.Add(sample);
            }
        }

        return new LegacyV1_PressureData
        {
            FilterType = (LegacyV1_PressureDataFilterType) filterType,
            FilterParameters = filterParameters,
            Samples = samples
        };
    }
}
