/*
 * Lets the BinaryFormatter write and rebuild an ObservableCollection<T> as one List<T> entry, so
 * legacy files holding such collections can be read back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers.Helpers
{
    internal sealed class ObservableCollectionSerializationSurrogate<T> : ISerializationSurrogate
    {
        /// <summary>
        /// Entry name matching the base Collection&lt;T&gt; items field, so reading looks up the
        /// same name that writing used.
        /// </summary>
        private const string _itemsKey = "Collection`1+items";

        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            ObservableCollection<T> collection = obj as ObservableCollection<T>;
            T[] array = new T[collection.Count];
            collection.CopyTo(array, 0);
            info.AddValue(_itemsKey, new List<T>(array));
        }

        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            List<T> list = info.GetValue(_itemsKey, typeof(List<T>)) as List<T>;
            // The loaded list is copied before wrapping, so the returned collection does not share
            // the deserialized list.
            return new ObservableCollection<T>(new List<T>(list));
        }
    }
}
