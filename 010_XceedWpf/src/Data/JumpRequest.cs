using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Starts a query before or after the items whose leading sort values equal Values.
  /// </summary>
  public sealed class JumpRequest
  {
    internal JumpRequest( IEnumerable<JumpValue> values, JumpStartPosition startPosition )
    {
      if( values == null )
        throw new ArgumentNullException( "values" );

      this.Values = new ReadOnlyCollection<JumpValue>( values.ToList() );
      this.StartPosition = startPosition;
    }

    public IList<JumpValue> Values
    {
      get;
      private set;
    }

    public JumpStartPosition StartPosition
    {
      get;
      private set;
    }
  }
}
