/*
 * Orders positions that come from one owner. Two keys are compared by their numeric values after
 * checking that they share an owner and a compatible query context, which may require mirroring
 * the other key's position. A key without a value sorts before a key with one, and two valueless
 * keys fall back to their hash codes.
 */
using System;
using System.Diagnostics;

namespace Xceed.Wpf.Data
{
  [DebuggerDisplay("Value = {Value}")]
  internal sealed class IndexKey : IComparable<IndexKey>, IComparable
  {
    internal IndexKey( object owner, DataQueryContext context )
    {
      if( owner == null )
        throw new ArgumentNullException( "owner" );

      if( context == null )
        throw new ArgumentNullException( "context" );

      this.Owner = owner;
      this.Context = context;
    }

    internal IndexKey( object owner, DataQueryContext context, long value )
      : this( owner, context )
    {
      this.Value = value;
    }

    internal long? Value
    {
      get;
      set;
    }

    internal DataQueryContext Context
    {
      get;
      private set;
    }

    private object Owner
    {
      get;
      set;
    }

    #region IComparable<IndexKey> Members

    public int CompareTo( IndexKey key )
    {
      // Owners are compared by reference, so keys from different owners throw; a null key, or a
      // non-IndexKey passed to the object overload, also throws.
      if( ( key == null ) || ( key.Owner != this.Owner ) )
        throw new DataInternalException( "Cannot compare the keys that are from different data sources." );

      if( object.ReferenceEquals( key, this ) )
        return 0;

      bool reverseSource;
      if( ! key.Context.IsSimilarContext( this.Context, out reverseSource ) )
        throw new DataInternalException( "Cannot compare the keys that have been generated in different context." );

      long? currentValue = this.Value;
      long? comparer = key.Value;
      if( currentValue != null && comparer != null )
      {
        long currenValueToUse = currentValue.Value;
        long comparerValueToUse = comparer.Value;

        // When the contexts run in opposite directions, the other key's position is mirrored
        // against the larger source size; for example, a size of 10 turns position 2 into 10 - 2 -
        // 1 = 7.
        if( reverseSource )
          comparerValueToUse = Math.Max( this.Context.DataSourceSize, key.Context.DataSourceSize ) - comparerValueToUse - 1;

        return currenValueToUse.CompareTo( comparerValueToUse );
      }

      if( currentValue == null && comparer != null )
        return -1;

      if( comparer == null && currentValue != null )
        return 1;

      // Cannot compare, therefore we need to use the hash code.

      int currentHash = this.GetHashCode();
      int comparerHash = key.GetHashCode();
      // Distinct valueless keys never compare as 0, and equal hash codes give -1.
      int result = ( currentHash > comparerHash ) ? 1 : -1;
      return result;
    }

    #endregion

    #region IComparable Members

    public int CompareTo( object key )
    {
      return this.CompareTo( key as IndexKey );
    }

    #endregion
  }
}
