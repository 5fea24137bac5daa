/*
 * Serializable legacy type for one channel's samples; ConvertFromLegacyData reads each channel's
 * values through Elements.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;

namespace TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers
{
    [Serializable]
    public class LegacyV1_DataVector : ReadOnlyObservableCollection<LegacyV1_DataInfo>
    {
        private readonly object _syncRoot = new object();

        public LegacyV1_DataVector()
            : base(new ObservableCollection<LegacyV1_DataInfo>(new List<LegacyV1_DataInfo>()))
        {
        }

        public object SyncRoot
        {
            get { return this._syncRoot; }
        }

        /// <summary>
        /// Returns the wrapped Items list itself rather than a copy, giving read access past the
        /// read-only wrapper.
        /// </summary>
        public virtual IList<LegacyV1_DataInfo> Elements
        {
            get { return this.Items; }
        }
    }

}
