/*
 * Reads old binary-formatted force plate files into the LegacyV1 types. The whole stream is first
 * read into a byte array so its bytes can be searched for embedded generic type names, and the
 * object is then deserialized from a memory copy. A redirecting binder maps old type names to
 * local types, and a surrogate handles observable collections. An assembly resolve handler,
 * attached only during the Deserialize call, maps the old assembly names onto this assembly.
 */
using TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers.Helpers;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using System.IO;
using System;
using System.Linq;
using TelnoRen.Utilities.Extensions;

namespace TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers
{
    public static class Legacy_ForceplateDataDeserializer
    {

        /// <summary>
        /// Drops the version and key parts of the requested assembly name. It answers all three old
        /// assembly names with the assembly holding the legacy types, and returns null for any
        /// other name so this handler leaves it unresolved.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string assemblyName = args.Name.Split(',')[0];
            switch (assemblyName)
            {
                case "TelnoRen.Model.Persistence.FileStorage":
                    return typeof(LegacyV1_ForcePlateData).Assembly;
                case "TelnoRen.Collect.HardwareVersions":
                    return typeof(LegacyV1_ForcePlateData).Assembly;
                case "TelnoRen.Model.Common":
                    return typeof(LegacyV1_ForcePlateData).Assembly;
            }

            return null;
        }

        /// <summary>
        /// Generic type names embed their argument types with assembly versions, so the exact name
        /// can't be written in advance. Instead, the full name is read out of the file bytes and
        /// bound only if it is found there.
        /// </summary>
        private static void AddBindingForPartialType(byte[] bytes, RedirectSerializationBinder binder, string partialtype, Type replaceType)
        {
            var foundType = LegacyTypeSerializationHelpers.TryGetFullTypeName(bytes, partialtype);
            if (foundType != null)
            {
                binder.TryAddBinding(foundType, replaceType);
            }
        }

		public static LegacyV1_ForcePlateData LoadData(Stream stream)
        {

            var streamInMemory = stream.ReadToEnd();

            var saveStream = new MemoryStream(streamInMemory);

            var formatter = new BinaryFormatter();
            var binder = new RedirectSerializationBinder();

            binder.TryAddBinding("TelnoRen.Model.Persistence.FileStorage.ForcePlate.ForcePlateData", typeof(LegacyV1_ForcePlateData));
            binder.TryAddBinding("TelnoRen.Model.Common.DataVector", typeof(LegacyV1_DataVector));
            binder.TryAddBinding("TelnoRen.Model.Common.DataInfo", typeof(LegacyV1_DataInfo));
            binder.TryAddBinding("TelnoRen.Model.Common.DataInfo[]", typeof(LegacyV1_DataInfo[]));
            // Each generic is registered for both the 4.0 and the 2.0 runtime library versions,
            // because the embedded name carries whichever version the stream was written with.
            AddBindingForPartialType(streamInMemory, binder, "System.Collections.Generic.Dictionary`2[[System.Int32, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[TelnoRen.Model.Common.DataVector", typeof(Dictionary<int, LegacyV1_DataVector>));
            AddBindingForPartialType(streamInMemory, binder, "System.Collections.Generic.Dictionary`2[[System.Int32, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[TelnoRen.Model.Common.DataVector", typeof(Dictionary<int, LegacyV1_DataVector>));
            AddBindingForPartialType(streamInMemory, binder, "System.Collections.Generic.KeyValuePair`2[[System.Int32, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[TelnoRen.Model.Common.DataVector", typeof(KeyValuePair<int, LegacyV1_DataVector>));
            AddBindingForPartialType(streamInMemory, binder, "System.Collections.Generic.KeyValuePair`2[[System.Int32, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[TelnoRen.Model.Common.DataVector", typeof(KeyValuePair<int, LegacyV1_DataVector>));
            AddBindingForPartialType(streamInMemory, binder, "System.Collections.ObjectModel.ObservableCollection`1[[TelnoRen.Model.Common.DataInfo, TelnoRen.Model.Common", typeof(ObservableCollection<LegacyV1_DataInfo>));
            AddBindingForPartialType(streamInMemory, binder, "System.Collections.Generic.List`1[[TelnoRen.Model.Common.DataInfo, TelnoRen.Model.Common", typeof(List<LegacyV1_DataInfo>));
            formatter.Binder = binder;
            // Simple assembly format lets the formatter load types without matching the exact
            // assembly version recorded in the stream.
            formatter.AssemblyFormat = FormatterAssemblyStyle.Simple;

            var surrogateSelector = new SurrogateSelector();

            // ObservableCollection contents are restored through this surrogate rather than
            // through the type's own serialized layout.
            surrogateSelector.AddSurrogate(typeof(ObservableCollection<LegacyV1_DataInfo>), new StreamingContext(StreamingContextStates.All), new ObservableCollectionSerializationSurrogate<LegacyV1_DataInfo>());

            formatter.SurrogateSelector = surrogateSelector;

            LegacyV1_ForcePlateData loadedObject;

            try
            {
                // The handler is attached only around Deserialize and removed in the finally
                // block. This keeps it off the process-wide AppDomain even when deserialization
                // throws.
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

                loadedObject = (LegacyV1_ForcePlateData)formatter.Deserialize(saveStream);
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
            }

            return loadedObject;
        }
    } 
}
