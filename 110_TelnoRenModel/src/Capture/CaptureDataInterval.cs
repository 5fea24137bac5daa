/*
 * Immutable value pairing a capture time interval with a trigger time. Two instances are equal
 * only when both fields are equal, and == and != use the same test.
 */
using System;
using MelraLin.Utils.Types;

namespace TelnoRen.Model.Capture
{
    public readonly struct CaptureDataInterval : IEquatable<CaptureDataInterval>
    {
        public TimeInterval CaptureTimeInterval { get; }
        public TimeSpan TriggerTime { get; }

        public CaptureDataInterval(TimeInterval captureTimeInterval, TimeSpan triggerTime)
        {
            CaptureTimeInterval = captureTimeInterval;
            TriggerTime = triggerTime;
        }

        public bool Equals(CaptureDataInterval other)
        {
            return CaptureTimeInterval.Equals(other.CaptureTimeInterval) && TriggerTime.Equals(other.TriggerTime);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            // Null and boxed values of any other type compare unequal.
            return obj is CaptureDataInterval && Equals((CaptureDataInterval)obj);
        }

        /// <summary>
        /// Multiplies the interval hash by 397 and XORs it with the trigger hash, so equal values
        /// always give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            // ReSharper disable NonReadonlyMemberInGetHashCode
            return (CaptureTimeInterval.GetHashCode() * 397) ^ TriggerTime.GetHashCode();
            // ReSharper restore NonReadonlyMemberInGetHashCode
        }

        public static bool operator ==(CaptureDataInterval left, CaptureDataInterval right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(CaptureDataInterval left, CaptureDataInterval right)
        {
            return !left.Equals(right);
        }
    }
}
