/*
 * Gathers, in one pass over a list of 2D samples, the largest speed and the extreme X and Y
 * positions. Each is kept as a DataInfo that also records a unit label and the time of the sample
 * where the extreme occurred.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using TelnoRen.Common;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.DALRETIX.Common;

namespace TelnoRen.DALRETIX.Analysis
{
    /// <summary>
    /// Stores statistics about intervals, ie; maximum values, minimum values, etc
    /// </summary>
    public class IntervalStatistics
    {
        /// <summary>
        /// Generic constructor
        /// </summary>
        public IntervalStatistics() {
            // Maxima start at Double.MinValue and minima at Double.MaxValue, so the first sample
            // replaces each of them. For an empty list these seeds remain, leaving each maximum
            // below its minimum and every time at zero.
            MaxSpeed = new DataInfo(SIUnits.GetAbbreviation(SIUnitTypes.Meter_Per_Second), Double.MinValue, TimeSpan.Zero);
            MaxPosX = new DataInfo(SIUnits.GetAbbreviation(SIUnitTypes.Meter), Double.MinValue, TimeSpan.Zero);
            MaxPosY = new DataInfo(SIUnits.GetAbbreviation(SIUnitTypes.Meter), Double.MinValue, TimeSpan.Zero);
            MinPosX = new DataInfo(SIUnits.GetAbbreviation(SIUnitTypes.Meter), Double.MaxValue, TimeSpan.Zero);
            MinPosY = new DataInfo(SIUnits.GetAbbreviation(SIUnitTypes.Meter), Double.MaxValue, TimeSpan.Zero);
            }

        public static IntervalStatistics GenerateFrom(IList<AnalyzeInfo2D> cogData) {
            var retval = new IntervalStatistics();
            // Strict comparisons keep the first sample that reaches an extreme, so on ties the
            // earliest time is recorded.
            for (int i = 0; i < cogData.Count; i++) {
                var current = cogData[i];

                //Max speed
                if (current.Speed > retval.MaxSpeed.Value) {
                    retval.MaxSpeed = new DataInfo(SIUnits.GetAbbreviation(SIUnitTypes.Meter_Per_Second), current.Speed, current.Time);
                    }
                // X and Y are tested independently, and one sample can set both the maximum and
                // the minimum of a coordinate, as the first sample always does.
                if (current.Position.X > retval.MaxPosX.Value) {
                    retval.MaxPosX = new DataInfo(SIUnits.GetAbbreviation(SIUnitTypes.Meter), current.Position.X, current.Time);
                    }
                if (current.Position.X < retval.MinPosX.Value) {
                    retval.MinPosX = new DataInfo(SIUnits.GetAbbreviation(SIUnitTypes.Meter), current.Position.X, current.Time);
                    }
                if (current.Position.Y > retval.MaxPosY.Value) {
                    retval.MaxPosY = new DataInfo(SIUnits.GetAbbreviation(SIUnitTypes.Meter), current.Position.Y, current.Time);
                    }
                if (current.Position.Y < retval.MinPosY.Value) {
                    retval.MinPosY = new DataInfo(SIUnits.GetAbbreviation(SIUnitTypes.Meter), current.Position.Y, current.Time);
                    }
                }
            return retval;
            }

        public override String ToString() {
            return String.Format("MaxSpeed: {0}\nMaxPosX: {1}\nMaxPosY: {2}\nMinPosX: {3}\nMinPosY: {4}\n",
                                 this.MaxSpeed, this.MaxPosX, this.MaxPosY, this.MinPosX, this.MinPosY);
            }
        /// <summary>
        /// Public mutable fields that GenerateFrom replaces whole rather than edits. AnalyzeAddress
        /// reads each field's Value to form ranges.
        /// </summary>
        public DataInfo MaxPosX;
        public DataInfo MaxPosY;
        public DataInfo MinPosX;
        public DataInfo MinPosY;
        public DataInfo MaxSpeed;
        }
}
