using System;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// The outcome of a find: the index of the matching item, or of the place where it would be
  /// when there is no exact match (IsMatch false).
  /// </summary>
  public sealed class FindResult
  {
    public FindResult( long index, bool isMatch )
    {
      if( index < 0 )
        throw new ArgumentOutOfRangeException( "index", "index must be greater than or equal to zero." );

      this.Index = index;
      this.IsMatch = isMatch;
    }

    public long Index
    {
      get;
      private set;
    }

    public bool IsMatch
    {
      get;
      private set;
    }
  }
}
