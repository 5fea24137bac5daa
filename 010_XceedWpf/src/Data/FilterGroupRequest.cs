using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Restricts a query to one group: one value per leading sort level.
  /// </summary>
  public sealed class FilterGroupRequest
  {
    internal FilterGroupRequest( IEnumerable<FilterGroupValue> values )
    {
      if( values == null )
        throw new ArgumentNullException( "values" );

      this.Values = new ReadOnlyCollection<FilterGroupValue>( values.ToList() );
    }

    public IList<FilterGroupValue> Values
    {
      get;
      private set;
    }
  }
}
