/*
 * A stop pairing an offset with a z-index factor in the range 0 to 1. Stops sort by offset through
 * IComparable.
 */
using System;

namespace Xceed.Wpf.ListBox
{
    public class ZIndexStop : IComparable
    {
        public double Offset { get; set; }

        private double m_zIndexFactor;
        public double ZIndexFactor
        {
            get
            {
                return m_zIndexFactor;
            }

            set
            {
                // Both ends of the range are allowed, so 0 and 1.0 are accepted while 1.01 throws.
                if( ( value < 0 ) || ( value > 1.0 ) )
                {
                    throw new ArgumentOutOfRangeException( "ZIndex", "ZIndexFactor must be between 0 and 1, inclusively." );
                }

                m_zIndexFactor = value;
            }
        }

        #region IComparable Members

        int IComparable.CompareTo( object obj )
        {
            ZIndexStop stop = obj as ZIndexStop;

            // Null also lands here, because the as cast yields null for it just as for a foreign
            // type.
            if( stop == null )
                throw new InvalidOperationException( "Cannot compare ZIndexStop with a type other than ZIndexStop." );

            if( this.Offset == stop.Offset )
                return 0;

            if( this.Offset < stop.Offset )
                return -1;

            return 1;
        }

        #endregion IComparable Members
    }
}
