using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using JetBrains.Annotations;

#nullable enable

namespace TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers.Helpers
{
    public sealed class RedirectSerializationBinder
        : SerializationBinder
    {
        private readonly Dictionary<string, Type> _typeDictionary = new();

        public override Type? BindToType(string assemblyName, string typeName)
        {
            if (!_typeDictionary.TryGetValue(typeName, out var typeToDeserialize))
            {
                // A type without a redirect keeps its own binding only when it comes from a library
                // the data files were written with: the core library, System or WindowsBase (which
                // held ObservableCollection) or one of the program's own libraries. Any other type
                // is refused.
                string name = new AssemblyName(assemblyName).Name!;
                if (name == "mscorlib" || name == typeof(object).Assembly.GetName().Name
                    || name == "System" || name == "WindowsBase"
                    || name.StartsWith("TelnoRen.", StringComparison.Ordinal))
                {
                    return null;
                }
                throw new SerializationException(typeName);
            }

            return typeToDeserialize;
        }

        internal void TryAddBinding(string? fromTypeName, Type? toType)
        {
            if (toType == null)
            {
                throw new ArgumentNullException(nameof(toType));
            }

            if (fromTypeName == null)
            {
                return;
            }

            _typeDictionary.Add(fromTypeName, toType);
        }
    }
}
