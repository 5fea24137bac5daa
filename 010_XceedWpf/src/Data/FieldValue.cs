/*
 * Pairs a field name with a value kept by the MemberValue base and shows both in the debugger.
 * Only code in this assembly can create one.
 */
using System.Diagnostics;

namespace Xceed.Wpf.Data
{
  [DebuggerDisplay( "FieldName = {FieldName}, Value = {Value}" )]
  public sealed class FieldValue : MemberValue
  {
    #region FieldName Property

    /// <summary>
    /// Gets the name of the field.
    /// </summary>
    public string FieldName
    {
      get;
      private set;
    }
    #endregion

    #region Constructors

    internal FieldValue( string fieldName, object value )
      : base( value )
    {
      this.FieldName = fieldName;
    }
    #endregion
  }
}
