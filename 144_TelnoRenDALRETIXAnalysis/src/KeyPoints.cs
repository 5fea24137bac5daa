/*
 * Holds the time markers of a swing: a QRSTU set of five times, four separately settable key
 * times, and a fixed Start and End. Setting any of the four key-time properties raises
 * KeyPointChanged with that property's name. SetQRSTU and Clone write the fields directly and
 * raise nothing. Equality and the hash code compare the stored times by value, so two separate
 * instances holding the same times are equal.
 */
using System;
using System.ComponentModel;

namespace TelnoRen.DALRETIX.Analysis
{
    public class KeyPoints : IEquatable<KeyPoints>
    {
        /// <summary>
        /// A plain value type: copies are independent, and Equals compares all five times.
        /// </summary>
        public struct QRSTU : IEquatable<QRSTU>
        {
            public TimeSpan Q;
            public TimeSpan R;
            public TimeSpan S;
            public TimeSpan T;
            public TimeSpan U;

            public Boolean Equals(QRSTU other) {
                return this.Q == other.Q &&
                       this.R == other.R &&
                       this.S == other.S &&
                       this.T == other.T &&
                       this.U == other.U;
            }
        }

        private PropertyChangedEventHandler KeyPointChangedHandler;

        public event PropertyChangedEventHandler KeyPointChanged
            {
            add {
                PropertyChangedEventHandler prevHandler = KeyPointChangedHandler;
                PropertyChangedEventHandler comparand;
                // Lock-free subscribe. It builds the combined delegate from a snapshot and stores
                // it only if the field still holds that snapshot. Otherwise it retries with the
                // value another thread stored, so concurrent adds are not lost.
                do {
                    comparand = prevHandler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Combine(comparand, value);
                    prevHandler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.KeyPointChangedHandler, newHandler, comparand);
                    } while ((object)prevHandler != (object)comparand);
                }

            remove {
                PropertyChangedEventHandler prevHandler = KeyPointChangedHandler;
                PropertyChangedEventHandler comparand;
                // Uses the same compare-and-swap retry as add, with Delegate.Remove. Removing a
                // handler that is not subscribed leaves the delegate unchanged.
                do {
                    comparand = prevHandler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Remove(comparand, value);
                    prevHandler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.KeyPointChangedHandler, newHandler, comparand);
                    } while ((object)prevHandler != (object)comparand);
                }
            }


        /// <summary>
        /// Writes the stored struct in place, which works because m_QRSTU is a field. No change
        /// event is raised.
        /// </summary>
        public void SetQRSTU(TimeSpan q, TimeSpan r, TimeSpan s, TimeSpan t, TimeSpan u) {
            this.m_QRSTU.Q = q;
            this.m_QRSTU.R = r;
            this.m_QRSTU.S = s;
            this.m_QRSTU.T = t;
            this.m_QRSTU.U = u;
            }

        /// <summary>
        /// Returns a copy of the struct, so changing the result does not change this object;
        /// SetQRSTU is the way to update it.
        /// </summary>
        public QRSTU GetQRSTU() {
            return m_QRSTU;
            }

        private QRSTU m_QRSTU;

        private TimeSpan m_TBS;
        private TimeSpan m_Impact;
        private TimeSpan m_StartOfTakeAway;
        private TimeSpan m_StartOfRelax;

        /// <summary>
        /// Start is always zero and End always 60000 ms, whatever points are stored.
        /// </summary>
        public TimeSpan Start {
            get { return TimeSpan.Zero; }
        }


        public TimeSpan End {
            get { return TimeSpan.FromMilliseconds(60000); }
        }

        /// <summary>
        /// The event fires on every assignment, even when the new value equals the old one.
        /// </summary>
        public TimeSpan StartOfTakeAway {
            get { return m_StartOfTakeAway; }
            set { m_StartOfTakeAway = value;
                if (KeyPointChangedHandler != null) { KeyPointChangedHandler(this, new PropertyChangedEventArgs("StartOfTakeAway")); }
                }
            }

        public TimeSpan TBS {
            get { return m_TBS;  }
            set { m_TBS = value;
                if (KeyPointChangedHandler != null) { KeyPointChangedHandler(this, new PropertyChangedEventArgs("TBS")); }
                }
            }


        public TimeSpan Impact {
            get { return m_Impact;  }
            set { m_Impact = value;
                if (KeyPointChangedHandler != null) { KeyPointChangedHandler(this, new PropertyChangedEventArgs("Impact")); }
                }
            }

        public TimeSpan StartOfRelax {
            get { return m_StartOfRelax; }
            set { m_StartOfRelax = value;
                if (KeyPointChangedHandler != null) { KeyPointChangedHandler(this, new PropertyChangedEventArgs("StartOfRelax")); }
                }
            }


        /// <summary>
        /// Start is constant, so it never differs, and End is not compared. other must be non-null
        /// because its members are read directly; the == operator checks for null first.
        /// </summary>
        public Boolean Equals(KeyPoints other) {
            return this.Start == other.Start &&
                   this.StartOfTakeAway == other.StartOfTakeAway &&
                   this.TBS == other.TBS &&
                   this.Impact == other.Impact &&
                   this.StartOfRelax == other.StartOfRelax &&
                   this.GetQRSTU().Equals(other.GetQRSTU());
            }

        public static Boolean operator ==(KeyPoints left, KeyPoints right) {
            if (ReferenceEquals(left, right)) { return true; }
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null)) { return false; }
            return left.Equals(right);
            }

        public static Boolean operator !=(KeyPoints left, KeyPoints right) {
            if (ReferenceEquals(left, right)) { return false; }
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null)) { return true; }
            return !left.Equals(right);
            }

        public override Boolean Equals(Object obj) {
            // Requires the exact type KeyPoints, so an instance of a derived type is never equal
            // through this overload.
            if (ReferenceEquals(obj, null) || obj.GetType() != typeof(KeyPoints)) { return false; }

            return Equals((KeyPoints)obj);
            }

        /// <summary>
        /// Combines the same stored times that Equals compares, with Start being constant. Each
        /// step multiplies by 397 before the XOR, so the order of the fields affects the result.
        /// </summary>
        public override Int32 GetHashCode() {
            var hashCode = this.m_QRSTU.GetHashCode();
            hashCode = (hashCode * 397) ^ this.m_TBS.GetHashCode();
            hashCode = (hashCode * 397) ^ this.m_Impact.GetHashCode();
            hashCode = (hashCode * 397) ^ this.m_StartOfTakeAway.GetHashCode();
            hashCode = (hashCode * 397) ^ this.m_StartOfRelax.GetHashCode();
            return hashCode;
            }

        /// <summary>
        /// Copies only the stored times. The clone starts with no KeyPointChanged subscribers, and
        /// creating it raises no event.
        /// </summary>
        public KeyPoints Clone() {
            var retval = new KeyPoints()
            {
                m_QRSTU = this.m_QRSTU,
                m_StartOfTakeAway = this.m_StartOfTakeAway,
                m_TBS = this.m_TBS,
                m_Impact = this.m_Impact,
                m_StartOfRelax = this.m_StartOfRelax,
            };
            return retval;
            }
        }
}
