using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using JetBrains.Annotations;

#nullable enable

namespace TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers.Helpers
{
    public sealed class RedirectSerializationBinder
        : SerializationBinder
    {
        private readonly Dictionary<string, Type> _typeDictionary = new();

        /// <summary>
        /// The assembly name is ignored and only the type name is matched. Returning null for an
        /// unmapped name leaves the formatter to resolve the type its default way.
        /// </summary>
        public override Type? BindToType(string assemblyName, string typeName)
        {
            if (!_typeDictionary.TryGetValue(typeName, out var typeToDeserialize))
            {
                return null;
            }

            return typeToDeserialize;
        }

        /// <summary>
        /// A null target throws and a null source name is skipped. A duplicate source name throws
        /// from Dictionary.Add.
        /// </summary>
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
