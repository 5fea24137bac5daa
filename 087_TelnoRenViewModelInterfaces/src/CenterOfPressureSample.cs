/*
 * Pairs a two-dimensional position with a timestamp to form one sample. Both are public fields, so
 * callers can reassign them after construction.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace TelnoRen.ViewModel.Interfaces
{
    public class CenterOfPressureSample
    {
        public Length2d Position;
        public TimeSpan Timestamp;

        public CenterOfPressureSample(Length2d position, TimeSpan timestamp)
        {
            this.Position = position;
            this.Timestamp = timestamp;
        }
    }
}
