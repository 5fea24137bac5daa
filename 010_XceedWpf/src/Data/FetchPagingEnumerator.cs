using System;
using System.Collections.Generic;
using System.Linq;

namespace Xceed.Wpf.Data
{
	/// <summary>
	/// Turns one jump, move and fetch request into a series of page-sized calls on the base
	/// enumerator. The way it splits the work depends on whether the move and the fetch go in the
	/// same direction.
	/// </summary>
	internal abstract class FetchPagingEnumerator<T> : PagingEnumerator<T>
	{
		#region Constructors

		protected FetchPagingEnumerator( IAsyncEnumerator childEnumerator )
			: base( childEnumerator )
		{
		}

		protected FetchPagingEnumerator( IAsyncEnumerator childEnumerator, Func<int> pageSize )
			: base( childEnumerator, pageSize )
		{
		}

		#endregion

		#region Methods

		#region BeginJumpMoveAndFetch

		public override JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback callback, object state )
		{
			// Parameters are checked before any asynchronous work starts, so bad input throws
			// synchronously.
			this.CheckMoveAndFetchParameters( parameters.ExpectedMoveCount, parameters.ExpectedFetchCount );

			// Create the asynchronous result that will track operation that is beginning.
			var outputAsyncResult = new JumpMoveAndFetchAsyncResult(
				FetchPagingEnumerator<T>.JumpMoveAndFetchCallId,
				callback,
				state,
				parameters );

			// The unidirectional and bidirectional tests are exact complements, so exactly one of
			// them accepts the request.
			if( this.HandleUnidirectionalPages( outputAsyncResult, parameters ) )
				return outputAsyncResult;

			if( this.HandleBidirectionalPages( outputAsyncResult, parameters ) )
				return outputAsyncResult;

			// This is reached only if both handlers decline, which their complementary conditions
			// rule out.
			throw new DataInternalException();
		}

		public override JumpMoveAndFetchResult<T> EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult asyncResult )
		{
			// Validate the asynchronous result.
			asyncResult.ValidateCallEnd( FetchPagingEnumerator<T>.JumpMoveAndFetchCallId );

			// We wait for the end to obtain the asynchronous results.
			// It will automatically throw an exception if anything occured during the operation.
			// Note that since we are creating the async result ourselves, it should never be null
			// if the state was set to 'Complete'.
			return asyncResult.GetCallResult<JumpMoveAndFetchResult<T>>();
		}

		#endregion

		/// <summary>
		/// Override this to compute a later page synchronously. The default returns the position
		/// and move unchanged with no implicit move.
		/// </summary>
		protected virtual Page GetNextPage( DataSourceContext context, SourcePosition sourcePosition, long moveCount, int moveUnit, int pageSize )
		{
			// The implementation of this method should perform the same logic as the BeginMoveAndFetch.
			// but without beginning an asynchronous operation ever (because of the need to return the results immediately).

			return new Page( sourcePosition, moveCount, 0 );
		}

		protected override void Dispose( bool disposing )
		{
			// The merge delegates test this flag after each call and stop paging, returning a null
			// result once disposal has started.
			this.m_disposed = true;

			base.Dispose( disposing );
		}

		#region GetUnidirectionalPages

		/// <summary>
		/// Describes where the next page starts, the move still to make from there, and the items
		/// already passed implicitly.
		/// </summary>
		protected struct Page
		{
			internal Page( SourcePosition sourcePosition, long moveCount, long implicitMoveCount )
			{
				// A null position is rejected here so that page merging can dereference it without
				// checks.
				if( sourcePosition == null )
					throw new ArgumentNullException( "sourcePosition" );

				this.SourcePosition = sourcePosition;
				this.MoveCount = moveCount;
				this.ImplicitMoveCount = implicitMoveCount;
			}

			internal readonly SourcePosition SourcePosition;
			internal readonly long MoveCount;
			internal readonly long ImplicitMoveCount;
		}

		/// <summary>
		/// The move and fetch share one direction. Pages are fetched repeatedly, skipped items are
		/// dropped, and requested items are collected until both counts reach zero or the source
		/// runs out.
		/// </summary>
		private JumpMoveAndFetchAsyncResult BeginGetUnidirectionalPages( JumpMoveAndFetchParameters parameters, AsyncCallback callback, object state )
		{
			// Get the current count to skip.
			long itemsCountToSkip = parameters.ExpectedMoveCount;
			int itemsCountToTake = parameters.ExpectedFetchCount;

			// Get the current source position.
			SourcePosition sourcePosition = parameters.SourcePosition;

			List<T> currentItems = new List<T>();
			long? actualMoveCount = null;
			SourcePosition endPosition = null;
			RelativeOffset endPositionOffset = null;
			EstimateInt64 totalItemsCount = null;

			// Indicates if this is the first page in which we perform our move and fetch.
			// This flag allow to modify the behavior accordingly.
			bool isFirstPage = true;

			// Compute the direction and the unit given the itemsCountToSkip and itemsCountToTake.
			var unit = (itemsCountToSkip != 0 ? Math.Sign( itemsCountToSkip ) : Math.Sign( itemsCountToTake ));

			Func<AsyncCallback, object, IAsyncResult> getPage = delegate( AsyncCallback cb, object st )
			{
				// Determine if we are at the begining of enumerator.
				long stepRequired = 0;
				// A move that starts out of bound spends one unit just to enter the range, so one
				// unit is taken from the remaining skip.
				if( itemsCountToSkip != 0 && sourcePosition.IsOutOfBound )
				{
					// We need to make at least one move to get in the range.
					stepRequired = unit;
					itemsCountToSkip -= unit;
				}

				// The amount of items we asked is itemsCountToSkip + itemsCountToTake.
				// In case when itemsCountToSkip is not 0 and itemsCountToTake is 0, we need to 
				// to add an item since we will retake the item that we last skipped.
				var expectedDisplacementCount = itemsCountToSkip + itemsCountToTake;
				// One extra unit is requested when only moving, because the last skipped item is
				// fetched again. It is also requested when fetching exactly one item from an item
				// position, because that position itself comes back first.
				if( ( itemsCountToSkip != 0 && itemsCountToTake == 0 )
					|| ( itemsCountToSkip == 0 && itemsCountToTake == unit && sourcePosition is ItemPosition ) )
				{
					expectedDisplacementCount += unit;
				}
				var pageSize = this.GetFetchCount( expectedDisplacementCount );

				// Only later pages go through GetNextPage. The default returns the same position
				// and move with no implicit move, so nothing is subtracted unless an override
				// reports one.
				if( !isFirstPage )
				{
					// We need to get the next page.
					Page page = this.GetNextPage( parameters.Context, sourcePosition, stepRequired, unit, pageSize );
					sourcePosition = page.SourcePosition;
					stepRequired = page.MoveCount;

					// We need to reduce the items to skip by the count of real item the enumerator could have moved on.
					if( itemsCountToSkip != 0 )
					{
						var implicitMove = page.ImplicitMoveCount;

						// Handle when the implicit move is not null.
						if( implicitMove != 0 )
						{
							itemsCountToSkip -= implicitMove;

							// The move count is only adjusted once the first page has made it
							// known. A null count stays null.
							if( actualMoveCount.HasValue )
							{
								actualMoveCount = actualMoveCount.Value + implicitMove;
							}
						}
					}
				}

				// We need to create the parameter for the begin move and fetch.
				var jumpParameters = new JumpMoveAndFetchParameters( sourcePosition, stepRequired, pageSize, parameters.ApproximateMove, parameters.Context );

				// We can send the begin with the new parameters.
				// Note that we use the cb and st from the begin of BeginGetAllPages.
				// Which means that the users of this method will get that result at
				// the end of the operation.
				return base.BeginJumpMoveAndFetch( jumpParameters, cb, st );
			};

			Func<AsyncResult, IAsyncResult, DependentCallResult> mergePage = null;
			mergePage = delegate( AsyncResult par, IAsyncResult iar )
			{
				// Note that we only use one call of our method with different
				// parameters each time so parameter is unused.
				JumpMoveAndFetchResult<T> moveResult = base.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )iar );

				// If there is no MoveResult, we simply return null and in this case, we must stop
				// paging because it should be synchronous only and no recalculation must occur during the fetch.
				if( this.m_disposed || ( moveResult == null ) )
					return new DependentCallResult( null );

				// We retrieve the new items that were fetched (null is acceptable for this operation).
				IEnumerable<T> newItems = moveResult.FetchedItems;

				// Update the actual move count.
				if( isFirstPage )
				{
					// Only update the actualCount from the first page.
					// Otherwise, we may erase the value obtained from the first page.
					actualMoveCount = moveResult.ActualMoveCount;

					// Verify and adjust itemsCountToSkip based on Item which can be implicitly 
					// moving from a null item to another item.
					ItemPosition itemPosition = moveResult.SourcePosition as ItemPosition;
					// A zero move from an item whose first fetched item differs means the position
					// moved implicitly. That move counts as one unit and uses up one unit of skip.
					if( ( actualMoveCount == 0 ) && ( itemsCountToSkip != 0 ) && ( itemPosition != null ) )
					{
						if( ( newItems != null ) && newItems.Any()
							&& !Object.Equals( itemPosition.Item, newItems.First() ) )
						{
							// We discovered that the position as changed because of the implicit movement.
							// We need to miss a step to keep the right amount of movement.
							// We also need to return this step for the actual move count.
							actualMoveCount = moveResult.GetFetchUnit();
							itemsCountToSkip -= Math.Sign( itemsCountToSkip );
						}
						else if( ( newItems == null ) && moveResult.EndPositionObject.IsOutOfBound )
						{
							// The next page is null. The possible item skiped by the implicit movement
							// is the end position (outOfBound).
							// Note: When the end position is not outOfBound and the new items is null
							// we must have already reached the skipped an exceeded complete already.
							// We need to miss a step to keep the right amount of movement.
							// We also need to return this step for the actual move count.
							actualMoveCount = moveResult.GetFetchUnit();
						}
					}
				}

				// Keep the total count as the last total count found.
				if( moveResult.TotalCount != null )
				{
					// The last exact total found wins. Once a page omits it, the kept value is
					// turned into an estimate.
					totalItemsCount = moveResult.TotalCount;

				}
				else if( totalItemsCount != null )
				{
					// Whatever we do to the total count, we will only be able to
					// guess the real total count.
					totalItemsCount = totalItemsCount.ToEstimate();
				}

				// If had new items, we need to resolved them after applying all the logic we want on them.
				if( newItems != null )
				{
					// We ask the count of items our new items and we remove the count of move that we already had because
					// we don't want to return them again.
					// Note: the Result property is true until the first time result property is false.
					int currentItemCount = newItems.Count() - ( moveResult.Result ? 1 : 0 );

					// We ensure that currentItemCount is at least 0 otherwise we will crash the application because
					// Skip and Take only support count >= 0.
					currentItemCount = Math.Max( 0, currentItemCount );

					// We only need to miss the first items or last items if we created a skip and it is not the first page.
					// When itemsCountToSkip != 0, we know that we miss item either in the previous or the current page.
					// When count hit 0, we know that from that point, we must not miss any items.
					if( itemsCountToSkip != 0 )
					{
						// We may only skip maximum the number of item that are displayed however we skipped an item on our
						// displacement so for the first page we could need to miss the last item and none from the end.
						// We compute the amount of item to skip as the minimum between requested skiped item and the actual item count.
						// itemsCountToSkip is converted using Math.Abs to avoid negative number problems.
						int toSkip = Convert.ToInt32( Math.Min( currentItemCount, Math.Abs( itemsCountToSkip ) ) );
						// toSkip is at most the items on this page, so a large skip is spread over
						// several pages. For example, a skip of 10 over pages of 4 takes 4, 4 and
						// then 2.
						if( toSkip > 0 )
						{
							var actualImplicitMove = toSkip * unit;

							if( actualMoveCount.HasValue )
							{
								actualMoveCount = actualMoveCount.Value + actualImplicitMove;
							}

							// Skip the missed items at the proper place.
							// Note: We must use the unit.
							newItems = newItems.Skip( toSkip );
							// The skip moves toward zero in the signed unit, so it never crosses
							// zero.
							itemsCountToSkip -= actualImplicitMove;
						}
					}

					// Items are resolved when we don't have anything to skip anymore and when the new items is not empty.
					if( ( itemsCountToSkip == 0 ) && newItems.Any() )
					{
						// We only need to remove the first multiple item if we are going after previous case and the first item
						// is equal to the current position.
						if( !isFirstPage && ( sourcePosition is ItemPosition ) && Object.Equals( newItems.First(), ( ( ItemPosition )sourcePosition ).Item ) )
						{
							// A later page starts on the item that ended the previous page, so
							// that duplicate is dropped.
							newItems = newItems.Skip( 1 );
						}

						// We need to TAKE the items we did not fetched yet.
						// We compute the amount of item to take as the minimum between requested take item and the actual item count.
						// We also ensure that the value is more or equal to 0 for a proper amount of item count.
						// itemsCountToSkip is converted using Math.Abs to avoid negative number problems.
						int itemToReturn = Math.Max( 0, Math.Min( newItems.Count(), Math.Abs( itemsCountToTake ) ) );
						if( itemToReturn > 0 )
						{
							// We should only return a sub range from the fetched items.
							currentItems.AddRange( newItems.Take( itemToReturn ) );

							// We remove the fetched items from the take count.
							newItems = newItems.Skip( itemToReturn );
							// The take count also moves toward zero by signed units. The loop ends
							// once both the skip and the take reach zero.
							itemsCountToTake -= ( itemToReturn * unit );
						}
					}
				}

				// Only ask for a new call if needed and one is allowed.
				// A new call request here means to fetch more data.
				bool hasResult = moveResult.Result;
				bool shouldEndCall = ( ( itemsCountToSkip == 0 ) && ( itemsCountToTake == 0 ) );

				// The loop stops when the source reports no more data or when both counts are used
				// up. Otherwise it fetches another page from the end of this one.
				if( ( !hasResult ) || shouldEndCall )
				{
					// Whatever occured, we need to update the end position, end position offset
					// and reSolve the end result.
					// Note: The total count have already been recomputed at this point.
					//
					// Keep a copy of the end position and its offset before calling the cb.
					endPosition = moveResult.EndPositionObject;
					endPositionOffset = moveResult.EndPositionOffset;

					if( shouldEndCall )
					{
						// Handle the special case where the EndPosition should not be the last requested item
						// but the last fetched item.
						// The special cases are:
						// - No more item can be fetched and the last was not fetched
						// - No more item can be fetched and more items than was asked for was fetched.
						bool hasMoreItemToFetch = ( newItems != null ) && newItems.Any();
						bool hasFetchedLastItems = !hasResult && ( newItems != null ) && ( currentItems.Count > 0 ) && !hasMoreItemToFetch;
						// The end position is rebuilt when items were fetched beyond the request,
						// or when the source ran out after items were collected. The result is
						// then reported as true.
						if( hasMoreItemToFetch | hasFetchedLastItems )
						{
							hasResult = true;

							// At this point, the next items would be whatever the actual end position is so we update it.
							T endResultItem;

							// The index of the fetched item in previous moveresult is different when we have
							// fetched already items and the last items was not fetched now.
							int moveFromLastMoveResult;
							if( currentItems.Count > 0 )
							{
								endResultItem = currentItems.Last();
								// When the last collected item is the end, the offset moves back
								// over the uncollected items still on the page. For example, 2
								// leftover items forward shift it by 2. When the source ran dry,
								// it shifts by a single unit.
								moveFromLastMoveResult = ( hasFetchedLastItems ) ? ( unit ) : ( newItems.Count() * unit );
							}
							else
							{
								endResultItem = newItems.First();
								// With nothing collected, the end is the first leftover item, so
								// it is one unit closer than the leftover count.
								moveFromLastMoveResult = ( hasFetchedLastItems ) ? ( unit ) : ( ( newItems.Count() - 1 ) * unit );
							}

							endPosition = new ItemPosition( endResultItem );

							// Support a null offsset.
							if( endPositionOffset != null )
							{
								// The ref position of the position change on the new item. This can be calculated using the
								// reference position of the last moveAndFetchResult.
								if( endPositionOffset.ReferencePosition == ReferencePoint.BeforeFirst )
								{
									// A BeforeFirst offset counts from the start, so moving the
									// end back toward the last collected item lowers it, while an
									// AfterLast offset rises.
									endPositionOffset -= moveFromLastMoveResult;
								}
								else
								{
									endPositionOffset += moveFromLastMoveResult;
								}
							}
						}
					}

					// Solve the result of the call.
					// Note that if the call results is false, we don't want to return
					// an empty item until we have something.
					// Without this check, we could tell that we have fetched 3 times
					// the PageSize instead of just twice because the second page would
					// have returned its value and the enumerator would also be in a false
					// state.
					ICollection<T> result = ( hasResult || ( currentItems.Count > 0 ) ) ? currentItems : null;

					// Create the new JumpMoveAndFetchResult and return it with no additionnal OnEnd call.
					return new DependentCallResult(
						new JumpMoveAndFetchResult<T>(
							( JumpMoveAndFetchAsyncResult )par,
							actualMoveCount,
							result,
							hasResult,
							endPosition,
							endPositionOffset,
							totalItemsCount ) );
				}
				else
				{
					// We should end this call and we should do another call.
					// We also need to uses the new getPageParameters as our move and fetch get parameters.
					sourcePosition = moveResult.EndPositionObject;
					// The next page starts from where this one ended, and later pages use
					// GetNextPage and the duplicate-first-item rule.
					isFirstPage = false;

					// Return a new dependent call.
					return new DependentCallResult( null, getPage, mergePage );
				}
			};

			// Create the async, starts the process and returns to the result;
			JumpMoveAndFetchAsyncResult outputAsyncResult = new JumpMoveAndFetchAsyncResult(
				FetchPagingEnumerator<T>.GetUnidirectionalPagesCallId,
				callback,
				state,
				parameters );
			// getPage and mergePage capture the counters above, so the pages run one after another
			// and the state carries from page to page.
			outputAsyncResult.Start( getPage, mergePage );

			return outputAsyncResult;
		}

		private DependentCallResult EndGetUnidirectionalPages( JumpMoveAndFetchAsyncResult asyncResult )
		{
			// Validate the asynchronous result.
			asyncResult.ValidateCallEnd( FetchPagingEnumerator<T>.GetUnidirectionalPagesCallId );

			// GetCallResult will throw if something else occured during the call.
			var moveResult = asyncResult.GetCallResult<JumpMoveAndFetchResult<T>>();

			return new DependentCallResult( moveResult );
		}

		/// <summary>
		/// Accepts a request when the move or the fetch is zero, or when both go the same way.
		/// </summary>
		private bool HandleUnidirectionalPages( JumpMoveAndFetchAsyncResult asyncResult, JumpMoveAndFetchParameters parameters )
		{
			long expectedMove = parameters.ExpectedMoveCount;
			int expectedFetch = parameters.ExpectedFetchCount;

			// Verify that the bidirectional query is not needed.
			if( ( expectedMove != 0 )
				&& ( expectedFetch != 0 )
				&& DataUtils.IsQueryingForward( expectedMove, expectedFetch ) != DataUtils.IsQueryingForward( 0, expectedFetch ) )
			{
				// It's not a unidirectional case.
				return false;
			}

			Func<AsyncCallback, object, IAsyncResult> getPages = delegate( AsyncCallback cb, object st )
			{
				return this.BeginGetUnidirectionalPages( parameters, cb, st );
			};
			Func<AsyncResult, IAsyncResult, DependentCallResult> getPagesHandler = delegate( AsyncResult par, IAsyncResult iar )
			{
				return this.EndGetUnidirectionalPages( ( JumpMoveAndFetchAsyncResult )iar );
			};

			// We don't use any cb, st parameter because we use the once called during the
			// process.
			asyncResult.Start( getPages, getPagesHandler );

			// Indicates we've handled the seek operation appropriately.
			return true;
		}
		#endregion

		#region GetBidirectionalPages

		/// <summary>
		/// The move is opposite to the fetch and shorter than the fetch. Two calls are made from
		/// the same source, first back and then forward.
		/// </summary>
		private JumpMoveAndFetchAsyncResult BeginGetBidirectionalPages( JumpMoveAndFetchParameters parameters, AsyncCallback callback, object state )
		{
			long itemsCountToSkip = parameters.ExpectedMoveCount;
			int itemsCountToTake = parameters.ExpectedFetchCount;

			// To summarize:
			// To have do a ExpectedMoveCount of -x and a ExpectedFetchCount of y, do
			// a first call with ExpectedMoveCount of -x and ExpectedFetchCount of x.
			// Then do a second call from the same source position with ExpectedMoveCount of 0 and ExpectedFetchCount of -x + y

			Func<AsyncCallback, object, IAsyncResult> getPage1 = delegate( AsyncCallback cb, object st )
			{
				// The first call moves backward and fetches the same count forward, which walks
				// back to the source. For a move of -3 with a fetch of 7, this call is (-3, 3) and
				// the second call is (0, 4). Convert.ToInt32 throws OverflowException when the
				// move is outside the int range.
				JumpMoveAndFetchParameters callParameters = new JumpMoveAndFetchParameters( parameters.SourcePosition, itemsCountToSkip, Convert.ToInt32( -itemsCountToSkip ), parameters.ApproximateMove, parameters.Context );

				// Use the cb and st of BeginMoveAndFetch
				IAsyncResult result = this.BeginJumpMoveAndFetch( callParameters, cb, st );

				return result;
			};


			Func<AsyncResult, IAsyncResult, DependentCallResult> mergePages = delegate( AsyncResult par, IAsyncResult iar )
			{
				// We don't care about the parameter of jmaf, we want to use the Begin paramters
				// so we use the callback/state from the begin.
				// Note that we only use one call of our method with different
				// parameters each time so parameter is unused in this case.
				var moveResult = this.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )iar );

				// GetCallResult will throw if something else occured during the call.
				if( this.m_disposed || ( moveResult == null ) )
					return new DependentCallResult( null );

				// If something occured during the first call, we don't want to call the second one.
				if( !moveResult.Result )
				{
					// When the first call fails, its result is returned unchanged and the second
					// call never starts.
					return new DependentCallResult(
						new JumpMoveAndFetchResult<T>(
							( JumpMoveAndFetchAsyncResult )par,
							moveResult.ActualMoveCount,
							moveResult.FetchedItems,
							moveResult.Result,
							moveResult.EndPositionObject,
							moveResult.EndPositionOffset,
							moveResult.TotalCount ) );
				}

				// The second call is needed to get the right amount of element.
				// We can perform the begin of the call more simply since we don't need to differenciate
				// it from the first one.
				Func<AsyncCallback, object, IAsyncResult> getPage2 = delegate( AsyncCallback cb, object st )
				{
					// In this case we expect to start after our previous query.

					JumpMoveAndFetchParameters callParameters = new JumpMoveAndFetchParameters( parameters.SourcePosition, 0, Convert.ToInt32( itemsCountToSkip + itemsCountToTake ), parameters.ApproximateMove, parameters.Context );

					// Use the cb and st of BeginMoveAndFetch
					return this.BeginJumpMoveAndFetch( callParameters, cb, st );
				};

				Func<AsyncResult, IAsyncResult, DependentCallResult> mergePage2 = delegate( AsyncResult p, IAsyncResult ar )
				{
					var secondResult = this.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )ar );

					// GetCallResult will throw if something else occured during the call.
					if( this.m_disposed || ( secondResult == null ) )
						return new DependentCallResult( null );

					// Items from the first call come first, then those from the second. The move
					// count is taken from the first call and everything else from the second.
					List<T> aggregatedItems = new List<T>( moveResult.FetchedItems );
					if( secondResult.FetchedItems != null )
					{
						aggregatedItems.AddRange( secondResult.FetchedItems );
					}

					return new DependentCallResult(
						new JumpMoveAndFetchResult<T>(
							( JumpMoveAndFetchAsyncResult )p,
							moveResult.ActualMoveCount,
							aggregatedItems,
							secondResult.Result,
							secondResult.EndPositionObject,
							secondResult.EndPositionOffset,
							secondResult.TotalCount ) );

				};

				// Start a new call to make all calls of the bidirectional stuffs.
				return new DependentCallResult( null, getPage2, mergePage2 );
			};

			// Create the async, starts the process and returns to the result;

			var outputAsyncResult = new JumpMoveAndFetchAsyncResult(
				FetchPagingEnumerator<T>.GetBidirectionalPagesCallId,
				callback,
				state,
				parameters );
			outputAsyncResult.Start( getPage1, mergePages );

			return outputAsyncResult;
		}

		private DependentCallResult EndGetBidirectionalPages( JumpMoveAndFetchAsyncResult asyncResult )
		{
			// Validate the asynchronous result.
			asyncResult.ValidateCallEnd( FetchPagingEnumerator<T>.GetBidirectionalPagesCallId );

			// GetCallResult will throw if something else occured during the call.
			var moveResult = asyncResult.GetCallResult<JumpMoveAndFetchResult<T>>();

			return new DependentCallResult( moveResult );
		}

		/// <summary>
		/// Accepts only opposite-direction requests and tries the reversed path first.
		/// </summary>
		private bool HandleBidirectionalPages( JumpMoveAndFetchAsyncResult asyncResult, JumpMoveAndFetchParameters parameters )
		{
			long expectedMove = parameters.ExpectedMoveCount;
			int expectedFetch = parameters.ExpectedFetchCount;


			// Verify that the bidirectional query is needed.
			if( ( expectedMove == 0 )
				|| ( expectedFetch == 0 )
				|| DataUtils.IsQueryingForward( expectedMove, expectedFetch ) == DataUtils.IsQueryingForward( 0, expectedFetch ) )
			{
				// It's not a bidirectional case.
				return false;
			}

			// Handle case where we want to fetch a limited number of items
			// and we are moving backward.

			if( this.HandleBidirectionalReversedPages( asyncResult, parameters ) )
				return true;


			Func<AsyncCallback, object, IAsyncResult> getPages = delegate( AsyncCallback cb, object st )
			{
				return this.BeginGetBidirectionalPages( parameters, cb, st );
			};
			Func<AsyncResult, IAsyncResult, DependentCallResult> getPagesHandler = delegate( AsyncResult par, IAsyncResult iar )
			{
				return this.EndGetBidirectionalPages( ( JumpMoveAndFetchAsyncResult )iar );
			};


			// We don't use any cb, st parameter because we use the once called during the
			// process.
			asyncResult.Start( getPages, getPagesHandler );

			// Indicates we've handled the jump appropriately.
			return true;
		}

		#endregion

		#region GetBidirectionalReversedPages

		/// <summary>
		/// The move is opposite to the fetch and at least as long as the fetch minus one. This is
		/// solved with a single call moving past the target and fetching back toward it.
		/// </summary>
		private JumpMoveAndFetchAsyncResult BeginGetBidirectionalReversedPages( JumpMoveAndFetchParameters parameters, AsyncCallback callback, object state )
		{
			// QueryingReversedPath:
			// 
			// When we need to fetch a limited number of items while moving backward :
			// Our problem here is that fetching algorithm fetch the item right after the current based on the absolute value of the index.
			// for example :  AfterLast 5 -3 7
			//					-> item 6 loaded (5 + (2) = 7, we skip 3 pId (2) 
			//						-> fetch item (7) = 7 + 1 OK
			//							-> fetch items (8, 7, 6) = 7 + (1, 0, -1) KO 7 would have been loaded twice and 8 not loaded
			//
			// The fix is to always displace ActualMoveCount by 1 in the last section when we calculate move and fetch parameters so item 8 is loaded.

			long itemsCountToSkip = parameters.ExpectedMoveCount;
			int itemsCountToTake = parameters.ExpectedFetchCount;
			var sourcePosition = parameters.SourcePosition;

			// Modify the parameters to adjust them for the reversed path algorithm.
			itemsCountToSkip += ( itemsCountToTake + DataUtils.GetUnit( itemsCountToSkip ) );
			itemsCountToTake = -itemsCountToTake;

			bool failFromStart = false;
			SourcePosition endPosition = null;
			RelativeOffset endPositionOffset = null;

			// The adjusted move is zero and the source is a boundary, so there is no item to start
			// from. The end position is pinned to that boundary at offset 0, and one unit is
			// shifted from the fetch into the move so the call steps into range before fetching.
			// The result is then forced to false through failFromStart.
			if( ( itemsCountToSkip == 0 ) && sourcePosition.IsOutOfBound )
			{
				failFromStart = true;

				endPosition = sourcePosition;
				endPositionOffset = new RelativeOffset( 0, sourcePosition.IsBeforeFirst ? ReferencePoint.BeforeFirst : ReferencePoint.AfterLast );

				// Take other unit for the last call.
				var unit = DataUtils.GetUnit( itemsCountToTake );
				itemsCountToSkip = unit;
				itemsCountToTake -= unit;
			}

			Func<AsyncCallback, object, IAsyncResult> getPage = delegate( AsyncCallback cb, object st )
			{
				// We don't care about the parameter of jmaf, we want to use the Begin paramters
				// so we use the callback/state from the begin.
				// Note that we only use one call of our method with different
				// parameters each time so parameter is unused in this case.
				JumpMoveAndFetchParameters callParameters = new JumpMoveAndFetchParameters(
					sourcePosition,
					itemsCountToSkip,
					itemsCountToTake,
					parameters.ApproximateMove,
					parameters.Context );

				// Use the cb and st of BeginMoveAndFetch
				return this.BeginJumpMoveAndFetch( callParameters, cb, st );
			};

			Func<AsyncResult, IAsyncResult, DependentCallResult> mergePage = delegate( AsyncResult par, IAsyncResult iar )
			{
				// Note that we only use one call of our method with different
				// parameters each time so parameter is unused.
				var moveResult = this.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )iar );

				// GetCallResult will throw if something else occured during the call.
				if( this.m_disposed || ( moveResult == null ) )
					return new DependentCallResult( null );

				// Negotiate the new result with respect to the fact that we reverted the move count.
				bool hasResult = ( !failFromStart && moveResult.Result );
				long? actualMoveCount = moveResult.ActualMoveCount;
				ICollection<T> fetchedItems = moveResult.FetchedItems;
				var totalItemsCount = moveResult.TotalCount;

				if( moveResult.Result )
				{
					// The rewritten call fetched in the direction opposite to the one requested,
					// so the list is reversed to restore the caller's order.
					List<T> reversedFetchedItems = new List<T>( fetchedItems.Reverse() );

					// We neverthelesss need to change the items before we return them but only the item count.
					fetchedItems = reversedFetchedItems;
					// The returned move count must include the displacement of the fetch, because
					// the rewritten call moved past the items it then fetched back.
					if( actualMoveCount != null )
					{
						// We need to move realActualMoveCount backward and forward by the fetchedItems.
						// We use the FetchUnit to ensure that it will make sense.
						actualMoveCount += moveResult.GetFetchDisplacement();
					}

					if( !failFromStart )
					{
						// We need to recalculate the positions.
						endPosition = moveResult.EndPositionObject;
						endPositionOffset = moveResult.EndPositionOffset;
						// With more than one item, the end position becomes the last item in
						// requested order, which is the first item actually fetched. With one
						// item, the end position reported by the call is already right.
						if( reversedFetchedItems.Count > 1 )
						{
							endPosition = new ItemPosition( reversedFetchedItems.Last() );

							if( endPositionOffset != null )
							{
								// For 4 reversed items, the reference moves back by 3 fetch units,
								// undoing the walk the fetch made from that item. A BeforeFirst
								// offset counts from the start, so it moves the opposite way from
								// an AfterLast offset.
								var moveToChangeRef = ( reversedFetchedItems.Count - 1 ) * -moveResult.GetFetchUnit();
								if( endPositionOffset.ReferencePosition == ReferencePoint.BeforeFirst )
								{
									endPositionOffset += moveToChangeRef;
								}
								else
								{
									endPositionOffset -= moveToChangeRef;
								}
							}
						}
					}
				}
				else
				{
					// This case happens when the first call failed to FetchPreviousItem before the SourceIndex.

					// In the case where the root call think it fetched an item by finding the current position and that position is not 
					// the real position we need to remove this item from the result since it will make us fetch an extra item.
					//
					// In other words, the result contains an item and that item was never checked to make sure we were at the right place.

					if( actualMoveCount != null )
					{
						// This follows the first-page rule of the unidirectional path. A zero move
						// from an item whose first fetched item differs, or with nothing fetched
						// against an out-of-bound end, means the source moved implicitly. That
						// implicit move counts as one fetch unit.
						ItemPosition startPosition = ( moveResult.SourcePosition as ItemPosition );
						if( ( actualMoveCount == 0 ) && ( startPosition != null )
							&& ( ( ( fetchedItems != null ) && fetchedItems.Any() && !object.Equals( startPosition.Item, fetchedItems.First() ) )
								|| ( ( fetchedItems == null ) && moveResult.EndPositionObject.IsOutOfBound ) ) )
						{
							actualMoveCount = moveResult.GetFetchUnit();
						}

						if( fetchedItems != null )
						{
							actualMoveCount += ( fetchedItems.Count() * moveResult.GetFetchUnit() );
						}
					}

					// The next call will fail if we return the SourcePosition as it is, so we complete the values.
					if( moveResult.ExpectedFetchCount > 0 )
					{
						// The end position becomes the boundary in the fetch direction, so that a
						// later call starting from it gets an out-of-bound position and not the
						// stale source position.
						endPosition = SourcePosition.AfterLast;
						endPositionOffset = new RelativeOffset( 0, ReferencePoint.AfterLast );
					}
					else
					{
						endPosition = SourcePosition.BeforeFirst;
						endPositionOffset = new RelativeOffset( 0, ReferencePoint.BeforeFirst );
					}
					// No items are returned when the call failed, even if some were fetched.
					fetchedItems = null;
				}

				return new DependentCallResult(
					new JumpMoveAndFetchResult<T>(
						( JumpMoveAndFetchAsyncResult )par,
						actualMoveCount,
						fetchedItems,
						hasResult,
						endPosition,
						endPositionOffset,
						totalItemsCount ) );
			};

			// Create the async, starts the process and returns to the result;
			var outputAsyncResult = new JumpMoveAndFetchAsyncResult(
				FetchPagingEnumerator<T>.GetBidirectionalReversedPagesCallId,
				callback,
				state,
				parameters );
			outputAsyncResult.Start( getPage, mergePage );

			return outputAsyncResult;
		}

		private DependentCallResult EndGetBidirectionalReversedPages( JumpMoveAndFetchAsyncResult asyncResult )
		{
			// Validate the asynchronous result.
			asyncResult.ValidateCallEnd( FetchPagingEnumerator<T>.GetBidirectionalReversedPagesCallId );

			// GetCallResult will throw if something else occured during the call.
			var moveResult = asyncResult.GetCallResult<JumpMoveAndFetchResult<T>>();

			return new DependentCallResult( moveResult );
		}

		private bool HandleBidirectionalReversedPages( JumpMoveAndFetchAsyncResult asyncResult, JumpMoveAndFetchParameters parameters )
		{
			// Interesting cases:
			// 3 -1 6 -> 4(...9) (BF)
			//
			// 3 -2 7 -> 5(...9), 3, 4, 5, 6 300 (BF)
			// 4 -2 7 -> 6(...9), 3, 4, 5, 6(...9), 7 500 (BF)
			//
			// 16 -3 100 -> 13 (...100), 6, 7, 8, 13 (...30), 28, 29, 30 600 (BF)
			//
			// case when we move too soon (first hit return in the middle of the list for example).
			// 100 -3 100 -> 97(...100) 98, 99, 100, 100, 100, 100 (AL)	(to have an example, there is a BF,BL,AF,AL to check)
			//
			// case where we move too much should return 0, 9 (AL)
			// 15 -15 100 -> 24(...100) 9, 10, 11, 12, 13, 14, 15, 0 (AL)   (also need example for BF, BL, AF

			long expectedMove = parameters.ExpectedMoveCount;
			int expectedFetch = parameters.ExpectedFetchCount;

			// Verify that the reverse bidirectional query is needed.
			if( ( expectedMove == 0 )
				|| ( expectedFetch == 0 )
				|| ( DataUtils.IsQueryingForward( expectedMove, expectedFetch ) == DataUtils.IsQueryingForward( 0, expectedFetch ) )
				|| ( Math.Abs( expectedMove ) < ( Math.Abs( expectedFetch ) - 1 ) ) )
			{
				// We are fetching more than the number of item that we are moving for.
				return false;
			}

			Func<AsyncCallback, object, IAsyncResult> getPages = delegate( AsyncCallback cb, object st )
			{
				return this.BeginGetBidirectionalReversedPages( parameters, cb, st );
			};
			Func<AsyncResult, IAsyncResult, DependentCallResult> getPagesHandler = delegate( AsyncResult par, IAsyncResult iar )
			{
				return this.EndGetBidirectionalReversedPages( ( JumpMoveAndFetchAsyncResult )iar );
			};


			// We don't use any cb, st parameter because we use the once called during the
			// process.
			asyncResult.Start( getPages, getPagesHandler );

			// Indicates we've handled the jump appropriately.
			return true;
		}

		#endregion

		#endregion


		#region Private/protected members

		/// <summary>
		/// Set only by Dispose and read by the merge delegates, which may run after disposal.
		/// </summary>
		private bool m_disposed;

		#region Private CallId Static Member

		/// <summary>
		/// Each operation has its own id, so an End call given the wrong async result is rejected
		/// by ValidateCallEnd.
		/// </summary>
		static private readonly Guid JumpMoveAndFetchCallId = DataUtils.CreateCallId();
		static private readonly Guid GetUnidirectionalPagesCallId = DataUtils.CreateCallId();
		static private readonly Guid GetBidirectionalPagesCallId = DataUtils.CreateCallId();
		static private readonly Guid GetBidirectionalReversedPagesCallId = DataUtils.CreateCallId();

		#endregion

		#endregion
	}
}
