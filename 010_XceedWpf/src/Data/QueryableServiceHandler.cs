/*
 * Never asks the data service for a count. It reports an approximate count from its
 * ApproximateCountManager, raises ItemCountChanged whenever a hint moves the estimate, and answers
 * count requests with the current estimate.
 */
using System;
using System.Data.Services.Client;

namespace Xceed.Wpf.Data
{
  internal class QueryableServiceHandler : QueryableHandler
  {
    private static readonly Guid GetItemCountCallId = DataUtils.CreateCallId();

    private ApproximateCountManager m_countManager = new ApproximateCountManager();

    public QueryableServiceHandler( DataServiceQuery dataSource )
      : base( dataSource )
    {
    }

    public override ValueSource ItemCountSource
    {
      get
      {
        return ValueSource.ApproximateCalculation;
      }
    }

    public override bool IsFullySynchronized
    {
      get
      {
        return true;
      }
    }

    internal override void AddItemCountHint( int value, bool isMaximumValue )
    {
      if( m_countManager.AddItemCountHint( value, isMaximumValue ) )
        RaiseItemCountChanged();
    }

    public override IAsyncResult BeginGetItemCount( AsyncCallback userCallback, object asyncState )
    {
      // The result is built from the estimate at call time, so the request never waits on the
      // service.
      return AsyncResultsExtensions.ExecuteSync
      (
        GetItemCountCallId,
        userCallback,
        asyncState,
        new GetCountResult( m_countManager.ApproximateCount )
      );
    }

    public override GetCountResult EndGetItemCount( IAsyncResult getCountAsyncResult )
    {
      // The call id pairs this End with BeginGetItemCount from this class.
      getCountAsyncResult.ValidateCallEnd( QueryableServiceHandler.GetItemCountCallId );
      return getCountAsyncResult.GetCallResult<GetCountResult>();
    }
  }
}
