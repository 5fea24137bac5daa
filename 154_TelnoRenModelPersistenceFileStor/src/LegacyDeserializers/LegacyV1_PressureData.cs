/*
 * Holds the old pressure pad types that deserialization fills when reading legacy pressure files.
 * A sample is a timestamped grid of integer readings with its cell spacing, and the data object
 * keeps an ordered list of samples plus a filter setting. The filter fields are marked as added in
 * stream version 2, so older streams leave them at their defaults.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using TelnoRen.Utilities.ASSERT;

namespace TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers
{
    [Serializable]
    public class LegacyV1_PressureSample : LegacyV1_IPressureSample, ICloneable
    {
        public Object Clone()
        {
            var clone = new LegacyV1_PressureSample();

            clone.CellSpacingMetersX = CellSpacingMetersX;
            clone.CellSpacingMetersY = CellSpacingMetersY;

            // The grid array is cloned so the copy's readings can change without touching the
            // original; the other members are value types.
            clone.Data = (int[,])Data.Clone();
            clone.TimeStamp = TimeStamp;

            return clone;
        }

        public double CellSpacingMetersX { get; set; }
        public double CellSpacingMetersY { get; set; }

        /// <summary>
        /// Rows is the first dimension of Data and Columns the second, the same [row, column] order
        /// used when grids are flattened for saving.
        /// </summary>
        public int Rows { get { return Data.GetLength(0); } }
        public int Columns { get { return Data.GetLength(1); } }
        public TimeSpan TimeStamp { get; set; }
        public int[,] Data { get; set; }
    }

    [Serializable]
    public class LegacyV1_PressureData
    {
        [OptionalField(VersionAdded=2)]
        private double[] _filterParameters;

        [OptionalField(VersionAdded = 2)]
        private int _filterType;

        private readonly IList<LegacyV1_IPressureSample> _pressureSamples = new List<LegacyV1_IPressureSample>();

        #region Public interface

        public IList<LegacyV1_IPressureSample> Samples { get { return _pressureSamples; } }
        public LegacyV1_PressureDataFilterType FilterType { get { return (LegacyV1_PressureDataFilterType)_filterType; } set { _filterType = (int)value; } }
        public double[] FilterParameters { get { return _filterParameters; } set { _filterParameters = value; } }
        /// <summary>
        /// Grid size comes from the first sample only, and an empty list gives 0.
        /// </summary>
        public int Rows { get { if (_pressureSamples == null || _pressureSamples.Count == 0) return 0; return _pressureSamples[0].Rows; } }
        public int Columns { get { if (_pressureSamples == null || _pressureSamples.Count == 0) return 0; return _pressureSamples[0].Columns; } }
        public int Count { get { return Samples.Count; } }

        #endregion Public interface

        #region Constructor & Destructor

        public LegacyV1_PressureData()
        {
            SetDefaultValues(new StreamingContext(StreamingContextStates.All));
        }

        /// <summary>
        /// This runs before fields are read from the stream, so fields absent from older streams
        /// keep these defaults. The constructor calls it too, which gives new objects the same
        /// starting state.
        /// </summary>
        [OnDeserializing]
        private void SetDefaultValues(StreamingContext context)
        {
            _filterType = 0;
            _filterParameters = null;
        }        

        #endregion Constructor & Destructor
    }
}
