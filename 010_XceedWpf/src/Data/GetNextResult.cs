/*
 * Immutable outcome of a fetch-next step: whether it succeeded, the item found, and whether that
 * item lies in the inclusive range.
 */
namespace Xceed.Wpf.Data
{
  internal class GetNextResult
  {
    internal GetNextResult()
      : this( false, null, true )
    {
    }

    /// <summary>
    /// A failed result must not carry an item; that combination throws DataInternalException.
    /// </summary>
    internal GetNextResult( bool success, DataPath item, bool isInInclusiveRange )
    {
      if( !success && ( item != null ) )
        throw new DataInternalException();

      this.Success = success;
      this.Item = item;
      this.IsInInclusiveRange = isInInclusiveRange;
    }

    internal bool Success
    {
      get;
      private set;
    }

    internal DataPath Item
    {
      get;
      private set;
    }

    internal bool IsInInclusiveRange
    {
      get;
      private set;
    }
  }
}
