/*
 * Rebuilds force plate data from a legacy binary-formatter stream by parsing it with NRBFReader
 * and reading values from the member dictionaries by key. The root yields the person weight,
 * sample count and device type. Each channel dictionary entry is then followed down its wrapped
 * collection to an array of data points, and ParseBinaryObjectDataInfo parses each point.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BinaryFormatDataStructure;
using MelraLin.Utils.Data;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers.Helpers;

namespace TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers;

/// <summary>
/// Utility class for reading legacy V1 ForcePlateData files.
/// </summary>
public static class Legacy_ForceplateDataDeserializer
{
    /// <summary>
    /// Loads a forceplate data file created using the original serialization code.
    /// </summary>
    public static LegacyV1_ForcePlateData LoadData(Stream stream)
    {
        var rootMembers = NrbfHelpers.GetMembers(NRBFReader.ReadStream(stream));

        // The keys come from the current model's property names through nameof, so renaming those
        // properties changes which stored keys are looked up.
        var personWeight = NrbfHelpers.GetBackingFieldValue<double>(rootMembers, nameof(ForcePlateData.PersonWeight));
        var count = NrbfHelpers.GetBackingFieldValue<int>(rootMembers, nameof(ForcePlateData.Count));
        var forcePlateType = NrbfHelpers.GetEnumBackingFieldValue<LegacyV1_ForcePlateDeviceType>(rootMembers, nameof(ForcePlateData.ForcePlateType));

        // The dictionary is stored as a KeyValuePairs array, and each item in it holds a key
        // member and a value member.
        var keyValuePairs = (object[])NrbfHelpers.GetMembers(rootMembers["<ChannelData>k__BackingField"])["KeyValuePairs"];
        var channelData = new Dictionary<int, List<LegacyV1_DataInfo>>();

        for (var i = 0; i < keyValuePairs.Length; ++i)
        {
            var keyValuePair = keyValuePairs[i];
            var key = (int) NrbfHelpers.GetMembers(keyValuePair)["key"];

            // The path value, list, items, _items leads four levels down from the pair to the
            // backing array of the wrapped list; a channel whose path is not found gets no entry.
            if (NrbfHelpers.InspectCollection(keyValuePair, 4, 0, ["value", "ReadOnlyCollection`1+list", "Collection`1+items", "_items"])
                is object[] values)
            {
                var dataInfos = new List<LegacyV1_DataInfo>(values.Length);
                for (var j = 0; j < values.Length; ++j)
                {
                    var dataInfo = ParseBinaryObjectDataInfo((BinaryObject) values[j]);
                    dataInfos.Add(dataInfo);
                }

                // A repeated key overwrites the earlier channel.
                channelData[key] = dataInfos;
            }
        }

        return new LegacyV1_ForcePlateData
        {
            PersonWeight = personWeight,
            Count = count,
            ForcePlateType = forcePlateType,
            ChannelData = channelData
        };
    }


    /// <summary>
    /// Time and Value are stored directly, while Unit is an enum object read through its value__
    /// member.
    /// </summary>
    private static LegacyV1_DataInfo ParseBinaryObjectDataInfo(BinaryObject binaryObject)
    {
        var members = NrbfHelpers.GetMembers(binaryObject);

        var timespan = (TimeSpan) members[$"<{nameof(LegacyV1_DataInfo.Time)}>k__BackingField"];
        var unit = (LegacyV1_SIUnitTypes) NrbfHelpers.GetMembers(members[$"<{nameof(LegacyV1_DataInfo.Unit)}>k__BackingField"])["value__"];
        var value = (double) members[$"<{nameof(LegacyV1_DataInfo.Value)}>k__BackingField"];

        return new LegacyV1_DataInfo
        {
            Time = timespan,
            Unit = unit,
            Value = value
        };
    }
}
