using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Looks for the first or last item whose leading sort values equal Values.
  /// </summary>
  public sealed class FindRequest
  {
    internal FindRequest( IEnumerable<FindValue> values, FindPosition position )
    {
      if( values == null )
        throw new ArgumentNullException( "values" );

      this.Values = new ReadOnlyCollection<FindValue>( values.ToList() );
      this.Position = position;
    }

    public IList<FindValue> Values
    {
      get;
      private set;
    }

    public FindPosition Position
    {
      get;
      private set;
    }
  }
}
