/*
 * Reads a first-format pressure recording with the BinaryFormatter. The whole stream is copied
 * into a byte array, and a binder redirects each old stored type name to its LegacyV1 replacement.
 * The result is cast to LegacyV1_PressureData.
 */
using System.Collections.Generic;
using System.IO;
using TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers.Helpers;
using TelnoRen.Collect.HardwareVersions;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Collect.Interfaces;

namespace TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers
{
    public static class Legacy_PressureDataDeserializer
    {
        public static LegacyV1_PressureData LoadData(Stream stream)
        {
            // The bytes are kept as an array because the generic list type name is searched for in
            // them below, and a MemoryStream over them is what gets deserialized.
            var data = stream.ReadToEnd();
            var ms = new MemoryStream(data);

            var binaryFormatter = new BinaryFormatter();

            // keep the binder locally scoped so it can be reinitialized for each deserialization 
            var legacyBinder = new RedirectSerializationBinder();
            // Each call maps a type name found in old files to the LegacyV1 type that takes its
            // place. Single types and array types need separate entries.
            legacyBinder.TryAddBinding("TelnoRen.Model.Persistence.FileStorage.PressurePad.PressureData",
                typeof(LegacyV1_PressureData));
            legacyBinder.TryAddBinding("TelnoRen.Model.Persistence.FileStorage.PressurePad.PressureSample",
                typeof(LegacyV1_PressureSample));
            legacyBinder.TryAddBinding("TelnoRen.Collect.Interfaces.IPressureSample",
                typeof(LegacyV1_IPressureSample));
            legacyBinder.TryAddBinding("TelnoRen.Model.Common.PressureSample",
                typeof(LegacyV1_PressureSample));
            legacyBinder.TryAddBinding("TelnoRen.Model.Common.PressureSample[]",
                typeof(LegacyV1_PressureSample[]));
            // Only a prefix of the stored list type name is given here; the full name is looked up
            // in the raw bytes.
            legacyBinder.TryAddBinding(
                LegacyTypeSerializationHelpers.TryGetFullTypeName(data, "System.Collections.Generic.List`1[[TelnoRen.Collect.Interfaces.IPressureSample"),
                typeof(List<LegacyV1_IPressureSample>));

            binaryFormatter.Binder = legacyBinder;
            // Simple assembly style lets types load without the exact assembly version recorded in
            // the file.
            binaryFormatter.AssemblyFormat = FormatterAssemblyStyle.Simple;

            // The cast throws if the root object is not a LegacyV1_PressureData.
            return (LegacyV1_PressureData) binaryFormatter.Deserialize(ms);
        }
    }
}
