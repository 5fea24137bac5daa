using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using JetBrains.Annotations;

#nullable enable

namespace TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers
{
    /*
     * This is the type that the .Net Remoting binary formatter will search for, so we need to
     * match the namespace and internal structure. Remoting is used when communicating with unknown formats,
     * which essentially are packed with metadata.
     */
    [Serializable]
    public class LegacyV1_DataVector : ReadOnlyObservableCollection<LegacyV1_DataInfo>
    {
        /// <summary>
        /// Starts with an empty wrapped collection. Elements exposes the wrapped Items list, which
        /// stays writable even though this type derives from a read-only collection.
        /// </summary>
        public LegacyV1_DataVector()
            : base(new ObservableCollection<LegacyV1_DataInfo>(new List<LegacyV1_DataInfo>())) { }

        public virtual IList<LegacyV1_DataInfo> Elements => Items;

        /// <summary>
        /// Each instance gets its own lock object, separate from the wrapped list.
        /// </summary>
        public object SyncRoot { get; } = new();
    }
}
