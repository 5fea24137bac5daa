/*
 * An immutable snapshot of a formatted filter: the condition text plus arrays that map parameter
 * ids to values and field ids to member names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xceed.Wpf.Data
{
  public sealed class SqlFilterExpressionResult
  {
    internal SqlFilterExpressionResult( string expression,
      IEnumerable<KeyValuePair<string, object>> parameters, 
      IEnumerable<KeyValuePair<string,string>> fields)
    {
      if( parameters == null )
        throw new ArgumentNullException( "parameters" );

      if (fields == null)
        throw new ArgumentNullException("fields");

      Expression = expression;
      // ToArray copies both sequences, so later changes to the formatter's lists do not reach this
      // result; the expression text is not checked for null.
      Parameters = parameters.ToArray();
      Fields = fields.ToArray();
    }

    public string Expression
    {
      get;
      private set;
    }

    public KeyValuePair<string, object>[] Parameters
    {
      get;
      private set;
    }

    public KeyValuePair<string, string>[] Fields
    {
      get;
      private set;
    } 
  }
}
