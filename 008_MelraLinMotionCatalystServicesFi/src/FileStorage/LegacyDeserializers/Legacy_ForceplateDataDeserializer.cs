/*
 * Decodes a force plate stream in the .NET binary format into LegacyV1_ForcePlateData. The stream
 * is parsed with NRBFReader, and the scalar properties are read from their backing fields. The
 * serialized channel dictionary's KeyValuePairs are then walked: each value is followed through
 * its nested collection wrappers to its item array. DataInfoBuilder turns each item into a
 * LegacyV1_DataInfo. A missing required member throws.
 */
using System.Reflection;
using BinaryFormatDataStructure;
using MelraLin.MotionCatalyst.Services.Files.FileStorage.LegacyDeserializers.Helpers;

namespace MelraLin.MotionCatalyst.Services.Files.FileStorage.LegacyDeserializers;

public static class Legacy_ForceplateDataDeserializer
{
    public static LegacyV1_ForcePlateData LoadData(Stream stream)
    {
        var objectDict = NrbfHelpers.GetMembers(NRBFReader.ReadStream(stream));

        var personWeight = NrbfHelpers.GetBackingFieldValue<double>(objectDict, "PersonWeight", MemberTypes.Property);
        var count = NrbfHelpers.GetBackingFieldValue<int>(objectDict, "Count", MemberTypes.Property);
        var forcePlateType = NrbfHelpers.GetEnumBackingFieldValue<LegacyV1_ForcePlateDeviceType>(objectDict, "ForcePlateType");

        //get channelData
        var keyValuePairs = (object[])NrbfHelpers.GetMembers(objectDict["<ChannelData>k__BackingField"])["KeyValuePairs"];
        // Each channel's values are collected from the serialized pairs.
        var channelData = new Dictionary<int, List<LegacyV1_DataInfo>>();
        
        for (var i = 0; i < keyValuePairs.Length; i++)
        {
            var key = (int)NrbfHelpers.GetMembers(keyValuePairs[i])["key"];
            // The path runs from the pair's "value", through the read-only collection's inner list
            // and the collection's items, to the list's "_items" array. Depth 4 returns that
            // array.
            var valueCollection = NrbfHelpers.InspectCollection(keyValuePairs[i], targetDepth: 4, currentDepth: 0, itemsKeyFilter: [ "value", "ReadOnlyCollection`1+list", "Collection`1+items", "_items" ]) as object[];
            // When the path yields no array, the channel is left out of the result instead of
            // being added empty.
            if (valueCollection != null)
            {
                var dataList = new List<LegacyV1_DataInfo>(valueCollection.Length);
                for (var j = 0; j < valueCollection.Length; j++)
                {
                    var dataInfo = DataInfoBuilder((BinaryObject)valueCollection[j]);
                    dataList.Add(dataInfo);
                }
                // The indexer is used, so a repeated key keeps the later list.
                channelData[key] = dataList;
            }
        }

        return new LegacyV1_ForcePlateData()
        {
            PersonWeight = personWeight,
            Count = count,
            ForcePlateType = forcePlateType,
            ChannelData = channelData
        };
    }

    /// <summary>
    /// Time and Value are unboxed directly, while Unit is unwrapped through the enum's "value__"
    /// member.
    /// </summary>
    internal static LegacyV1_DataInfo DataInfoBuilder(BinaryObject binaryObject)
    {
        var dataInfoDict = NrbfHelpers.GetMembers(binaryObject);

        return new LegacyV1_DataInfo()
        {
            Time = (TimeSpan)dataInfoDict["<Time>k__BackingField"],
            Unit = (LegacyV1_SIUnitTypes)NrbfHelpers.GetMembers(dataInfoDict["<Unit>k__BackingField"])["value__"],
            Value = (double)dataInfoDict["<Value>k__BackingField"]
        };
    }
}
