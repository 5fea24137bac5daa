using System;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Asynchronous enumerator of groups that can also fetch the items below its groups and count
  /// the items of one group.
  /// </summary>
  internal interface IGroupEnumerator : IAsyncEnumerator<DataPath>
  {
    IAsyncResult BeginGetBaseItems( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState );
    JumpMoveAndFetchResult<DataPath> EndGetBaseItems( JumpMoveAndFetchAsyncResult jumpMoveAndFetchAsyncResult );

    IAsyncResult BeginGroupItemCount( DataSourceContext context, DataPath groupPath, AsyncCallback userCallback, object asyncState );
    EstimateInt64 EndGroupItemCount( IAsyncResult asyncResult );
  }
}
