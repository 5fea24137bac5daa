/*
 * Extension helpers for the data-source enumerator interfaces. Some overloads fill in default
 * arguments (a non-approximate move or a fetch count of zero) and discard the outputs the caller
 * does not need. The Sync* methods call a Begin method with no callback or state, pass the result
 * through EnsureSyncness, and give it to the matching End method, so the caller gets the outputs
 * from one call. Other helpers build JumpMoveAndFetch parameters for moving home or to the end and
 * for fetching all items.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
	internal static class EnumeratorExtensions
	{
		/// <summary>
		/// An exact move only: the fetch count is 0, and every output except the bool is discarded.
		/// </summary>
		internal static bool Move( this ISyncDataSourceEnumerator enumerator, long expectedMoveCount )
		{
			return Move( enumerator, false, expectedMoveCount );
		}

		internal static bool Move( this ISyncDataSourceEnumerator enumerator, bool approximateMove, long expectedMoveCount )
		{
			long? actualMoveCount;
			ICollection<DataPath> fetchedItems;
			EstimateInt64 totalCount;
			RelativeOffset endPositionOffset;

			return enumerator.MoveAndFetch( approximateMove, expectedMoveCount, 0, out actualMoveCount, out fetchedItems, out endPositionOffset, out totalCount );
		}

#region MoveAndFetch<DataPath>

		/// <summary>
		/// Forwards with approximateMove set to false.
		/// </summary>
		internal static bool MoveAndFetch( this ISyncDataSourceEnumerator enumerator, long expectedMoveCount, int expectedFetchCount, out long? actualMoveCount,
			out ICollection<DataPath> fetchedItems, out RelativeOffset endPositionOffset, out EstimateInt64 totalCount )
		{
			return enumerator.MoveAndFetch( false, expectedMoveCount, expectedFetchCount, out actualMoveCount, out fetchedItems, out endPositionOffset, out totalCount );
		}

        /// <summary>
        /// Exposes only the fetched items and drops the other outputs.
        /// </summary>
        public static bool MoveAndFetch(this ISyncDataSourceEnumerator enumerator, long expectedMoveCount, int expectedFetchCount,
            out ICollection<DataPath> fetchedItems)
        {
            return MoveAndFetch( enumerator, false, expectedMoveCount, expectedFetchCount, out fetchedItems );
        }

        public static bool MoveAndFetch(this ISyncDataSourceEnumerator enumerator, bool approximateMove, long expectedMoveCount, int expectedFetchCount,
            out ICollection<DataPath> fetchedItems)
        {
            long? actualMoveCount;
            RelativeOffset endPositionOffset;
            EstimateInt64 totalCount;

            return enumerator.MoveAndFetch(approximateMove, expectedMoveCount, expectedFetchCount, out actualMoveCount, out fetchedItems, out endPositionOffset, out totalCount);
        }
#endregion

#region (A)sync DataPath MoveAndFetch

		/// <summary>
		/// An exact move: approximateMove is false.
		/// </summary>
		internal static IMoveAndFetchAsyncResult BeginMoveAndFetch( this IAsyncDataSourceEnumerator enumerator, long expectedMoveCount, int expectedFetchCount, AsyncCallback asyncCallback, object asyncState )
		{
			return enumerator.BeginMoveAndFetch( false, expectedMoveCount, expectedFetchCount, asyncCallback, asyncState );
		}

		internal static bool SyncMoveAndFetch( this IAsyncDataSourceEnumerator enumerator, bool approximateMove, long expectedMoveCount, int expectedFetchCount, out long? actualMoveCount,
			out ICollection<DataPath> fetchedItems, out RelativeOffset endPositionOffset, out EstimateInt64 totalCount )
		{
			// The value given to EndMoveAndFetch is the same async result that BeginMoveAndFetch
			// on this enumerator returned.
			IMoveAndFetchAsyncResult asyncResult = enumerator.BeginMoveAndFetch( approximateMove, expectedMoveCount, expectedFetchCount, null, null ).EnsureSyncness<IMoveAndFetchAsyncResult>();
			MoveAndFetchResult<DataPath> result = enumerator.EndMoveAndFetch( asyncResult );
            fetchedItems = result.FetchedItems;
            actualMoveCount = result.ActualMoveCount;
            endPositionOffset = result.EndPositionOffset;
            totalCount = result.TotalCount;

			return result.Result;
		}

		internal static GroupFetchResult SyncFetchGroup( this IAsyncDataSourceEnumerator enumerator, DataPath groupPath, GroupTarget groupTarget, int expectedFetchCount )
		{
			// The same Begin, EnsureSyncness, End pattern as the other Sync helpers, here for
			// fetching a group.
			IAsyncResult asyncResult = enumerator.BeginFetchGroup( groupPath, groupTarget, expectedFetchCount, null, null ).EnsureSyncness();
			return enumerator.EndFetchGroup( asyncResult );
		}

		internal static void SyncReset( this IAsyncDataSourceEnumerator enumerator )
		{
			IAsyncResult asyncResult = enumerator.BeginReset( null, null ).EnsureSyncness();
			enumerator.EndReset( asyncResult );
		}

#endregion

#region JumpMoveAndFetch<T>

		/// <summary>
		/// Starts before the first position, steps one forward and fetches nothing. The bool from
		/// the enumerator is the result.
		/// </summary>
		public static bool MoveToHome<T>( this ISyncEnumerator<T> enumerator )
		{
			JumpMoveAndFetchParameters parameters = new JumpMoveAndFetchParameters( SourcePosition.BeforeFirst, 1, 0 );
			SourcePosition endPosition;
			long? actualMoveCount;
			ICollection<T> fetchedItems;
			RelativeOffset endPositionOffset;
			EstimateInt64 totalCount;
			return enumerator.JumpMoveAndFetch( parameters, out actualMoveCount, out fetchedItems, out endPosition, out endPositionOffset, out totalCount );
		}

		public static bool MoveToEnd<T>( this ISyncEnumerator<T> enumerator )
		{
			// The mirror of MoveToHome: one step backward from after the last position.
			JumpMoveAndFetchParameters parameters = new JumpMoveAndFetchParameters( SourcePosition.AfterLast, -1, 0 );
			SourcePosition endPosition;
			long? actualMoveCount;
			ICollection<T> fetchedItems;
			RelativeOffset endPositionOffset;
			EstimateInt64 totalCount;
			return enumerator.JumpMoveAndFetch( parameters, out actualMoveCount, out fetchedItems, out endPosition, out endPositionOffset, out totalCount );
		}

		/// <summary>
		/// A null start is refused here, before the parameters are built.
		/// </summary>
		public static bool JumpMoveAndFetch<T>( this ISyncEnumerator<T> enumerator, SourcePosition startPosition, long expectedMoveCount, int expectedFetchCount, out ICollection<T> fetchedItems )
		{
			if( startPosition == null )
				throw new ArgumentNullException( "startPosition" );

			JumpMoveAndFetchParameters parameters = new JumpMoveAndFetchParameters( startPosition, expectedMoveCount, expectedFetchCount );
			
			SourcePosition endPosition;
			long? actualMoveCount;
			RelativeOffset endPositionOffset;
			EstimateInt64 totalCount;
			return enumerator.JumpMoveAndFetch( parameters, out actualMoveCount, out fetchedItems, out endPosition, out endPositionOffset, out totalCount );
		}

        public static bool JumpMoveAndFetch<T>(this ISyncEnumerator<T> enumerator, T startItem, long expectedMoveCount, int expectedFetchCount,
            out ICollection<T> fetchedItems)
        {
            // Wraps the item in an ItemPosition and uses the overload that takes a position.
            return JumpMoveAndFetch<T>( enumerator, new ItemPosition( startItem ), expectedMoveCount, expectedFetchCount, out fetchedItems );
        }

#endregion

#region FetchAll extensions method

		/// <summary>
		/// The sign of the fetch count follows the direction. Forward uses BeforeFirst, +1 and
		/// int.MaxValue, and reverse uses AfterLast, -1 and int.MinValue. A null result becomes an
		/// empty list, so callers never get null.
		/// </summary>
		public static ICollection<T> FetchAll<T>( this ISyncEnumerator<T> enumerator, bool reverseOrder )
		{
			ICollection<T> results;

			SourcePosition startPosition;
			int expectedMoveCount;
			int expectedFetchCount;
			if( reverseOrder )
			{
				startPosition = SourcePosition.AfterLast;
				expectedMoveCount = -1;
				expectedFetchCount = int.MinValue;
			}
			else
			{
				startPosition = SourcePosition.BeforeFirst;
				expectedMoveCount = 1;
				expectedFetchCount = int.MaxValue;
			}

			enumerator.JumpMoveAndFetch<T>( startPosition, expectedMoveCount, expectedFetchCount, out results );

			if( results == null )
				results = new List<T>( 0 );

			return results;
		}

#endregion FetchAll extensions method

#region Async Count

		/// <summary>
		/// The Begin, EnsureSyncness, End pattern for counting items.
		/// </summary>
		internal static CountResult SyncCount<T>( this IAsyncEnumerator<T> enumerator, CountParameters parameters )
		{
			IAsyncResult asyncResult = enumerator.BeginCount( parameters, null, null ).EnsureSyncness();
			CountResult result = enumerator.EndCount( asyncResult );

			return result;
		}

		/// <summary>
		/// The same pattern for counting groups.
		/// </summary>
		internal static GroupCountResult SyncGroupCount<T>( this IAsyncEnumerator<T> enumerator, CountParameters parameters )
		{
			IAsyncResult asyncResult = enumerator.BeginGroupCount( parameters, null, null ).EnsureSyncness();
			GroupCountResult result = enumerator.EndGroupCount( asyncResult );

			return result;
		}

		/// <summary>
		/// The same pattern for statistic values.
		/// </summary>
		internal static StatResults SyncGetStatValues<T>( this IAsyncEnumerator<T> enumerator, StatParameters parameters )
		{
			IAsyncResult asyncResult = enumerator.BeginGetStatValues( parameters, null, null ).EnsureSyncness();
			StatResults result = enumerator.EndGetStatValues( asyncResult );

			return result;
		}

#endregion

		/// <summary>
		/// The typed variant: the fetched items come back as ICollection&lt;T&gt; from
		/// FetchedItems.
		/// </summary>
		internal static bool SyncJumpMoveAndFetch<T>( this IAsyncEnumerator<T> enumerator, JumpMoveAndFetchParameters parameters,
			out long? actualMoveCount, out ICollection<T> fetchedItems, out SourcePosition endPosition, out RelativeOffset endPositionOffset, out EstimateInt64 totalCount )
		{
			JumpMoveAndFetchAsyncResult asyncResult = enumerator.BeginJumpMoveAndFetch( parameters, null, null ).EnsureSyncness<JumpMoveAndFetchAsyncResult>();
			JumpMoveAndFetchResult<T> result = enumerator.EndJumpMoveAndFetch( asyncResult );

            fetchedItems = result.FetchedItems;
			actualMoveCount = result.ActualMoveCount;
			endPosition = result.EndPositionObject;
			endPositionOffset = result.EndPositionOffset;
			totalCount = result.TotalCount;

			return result.Result;
		}

		/// <summary>
		/// The untyped variant: it reads FetchedObjects into a non-generic ICollection, and its
		/// other outputs match the generic overload.
		/// </summary>
		internal static bool SyncJumpMoveAndFetch( this IAsyncEnumerator enumerator, JumpMoveAndFetchParameters parameters,
			out long? actualMoveCount, out ICollection fetchedObjects, out SourcePosition endPosition, out RelativeOffset endPositionOffset, out EstimateInt64 totalCount )
		{
			JumpMoveAndFetchAsyncResult asyncResult = enumerator.BeginJumpMoveAndFetch( parameters, null, null ).EnsureSyncness<JumpMoveAndFetchAsyncResult>();
			JumpMoveAndFetchResult result = enumerator.EndJumpMoveAndFetch( asyncResult );

			fetchedObjects = result.FetchedObjects;
			actualMoveCount = result.ActualMoveCount;
			endPosition = result.EndPositionObject;
			endPositionOffset = result.EndPositionOffset;
			totalCount = result.TotalCount;

			return result.Result;
		}

		/// <summary>
		/// Passes ExpectedFetchCount to DataUtils.GetUnit. GetMoveUnit does the same with
		/// ExpectedMoveCount.
		/// </summary>
		public static int GetFetchUnit( this JumpMoveAndFetchParameters parameters )
		{
			return DataUtils.GetUnit( parameters.ExpectedFetchCount );
		}

		public static int GetMoveUnit( this JumpMoveAndFetchParameters parameters )
		{
			return DataUtils.GetUnit( parameters.ExpectedMoveCount );
		}
	}
}
