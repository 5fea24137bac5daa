/*
 * Lets a binary formatter store an ObservableCollection<T> as a plain List<T> under one entry and
 * rebuild a new collection from it on reading. The entry name matches the way the formatter names
 * the items field inherited from Collection<T>.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

#nullable enable

namespace TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers.Helpers
{
    internal sealed class ObservableCollectionSerializationSurrogate<T>
        : ISerializationSurrogate
    {
        private const string _itemsKey = "Collection`1+items";

        #region ISerializationSurrogate Members

        public void GetObjectData(object? obj, SerializationInfo info, StreamingContext context)
        {
            var original = (ObservableCollection<T>)obj!;
            var temp = new T[original.Count];
            original.CopyTo(temp, 0);
            info.AddValue(_itemsKey, new List<T>(temp));
        }

        public object SetObjectData(
            object? obj,
            SerializationInfo info,
            StreamingContext context,
            ISurrogateSelector? selector)
        {
            var temp = (List<T>?)info.GetValue(_itemsKey, typeof(List<T>));
            // A missing or null entry gives an empty collection; the obj argument is ignored and
            // the returned instance is the one used.
            return new ObservableCollection<T>(temp == null ? new List<T>() : new List<T>(temp));
        }
        #endregion
    }
}
