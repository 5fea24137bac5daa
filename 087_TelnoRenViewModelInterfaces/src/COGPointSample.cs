/*
 * Pairs a two-dimensional position with the time it was sampled; both are public, writable fields
 * set by the constructor, so any holder of the object can change either.
 */
using System;
using TelnoRen.Common.Units;

namespace TelnoRen.ViewModel.Interfaces
{
    public class COGPointSample
    {
        #region Fields
        #region Public

        public SIDistance2D Position;

        public TimeSpan Timestamp;

        #endregion
        #endregion

        #region Constructors
        public COGPointSample(SIDistance2D position, TimeSpan timestamp)
        {
            Position = position;
            Timestamp = timestamp;
        }
        #endregion
    }
}
