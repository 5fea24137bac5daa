using System;

namespace Xceed.Wpf.ListBox
{
  /// <summary>
  /// A Value that is used to fill the Header.
  /// FieldName corresponds to the column name
  /// Value can be the value of a FieldName or a secondary grouping descriptor.
  /// </summary>
  public class FieldNameValuePair
  {
    /// <summary>
    /// Value may be null; only fieldName is required.
    /// </summary>
    public FieldNameValuePair( object value, string fieldName )
    {
      // A null field name throws NullReferenceException, not ArgumentNullException.
      if( fieldName == null )
        throw new NullReferenceException( "Field name could not be null" );

      this.Value = value;
      this.FieldName = fieldName;
    }

    public object Value
    {
      get;
      private set;
    }

    public string FieldName
    {
      get;
      private set;
    }

    /// <summary>
    /// IsLeaf and IsRoot are set only inside this library.
    /// </summary>
    public bool IsLeaf
    {
      get;
      internal set;
    }

    public bool IsRoot
    {
      get;
      internal set;
    }
  }
}
