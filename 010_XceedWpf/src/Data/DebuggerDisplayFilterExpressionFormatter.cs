/*
 * Turns a filter expression into text for debugger display. Each ToString call runs the base
 * formatter's Visit and returns the text it built.
 */
namespace Xceed.Wpf.Data
{
  internal class DebuggerDisplayFilterExpressionFormatter : FilterExpressionFormatter
  {
    #region Constructors

    internal DebuggerDisplayFilterExpressionFormatter( FilterExpressionBase expression )
      : base( expression )
    {
    }
    #endregion Constructors

    #region Overridess of Object

    public override string ToString()
    {
      this.Visit();
      return this.PartialResult.ToString();
    }
    #endregion
  }
}
