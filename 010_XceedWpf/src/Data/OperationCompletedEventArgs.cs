/*
 * Event data for a finished data source operation, in one of two forms chosen by the constructor.
 * The Items form carries the fetch result, replacement pairs and deletions. The StatResult form
 * carries the statistics request with its dummy and real results. Properties belonging to the
 * other form keep their default values.
 */
using System;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  internal class OperationCompletedEventArgs<T> : EventArgs
  {
    internal OperationCompletedEventArgs( DataSourceContext context, JumpMoveAndFetchResult<T> operation, IList<System.Tuple<T, T>> replacements, IList<T> deletions )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      // A non-empty deletions list is accepted only when the operation ended out of bound; a null
      // or empty list is always accepted.
      if( (deletions != null) && (deletions.Count > 0) && !operation.EndPositionObject.IsOutOfBound )
        throw new ArgumentException( "The specified deletions list should be empty if the operation completed successfully.", "deletions" );

      this.Context = context;
      this.Action = OperationCompletedAction.Items;
      this.Operation = operation;
      this.Replacements = replacements;
      this.Deletions = deletions;
    }

    internal OperationCompletedEventArgs( StatParameters statParameters, StatResults dummyResults, StatResults realResults )
    {
      // The context is read from statParameters, so both forms expose a non-null Context.
      if( statParameters.Context == null )
        throw new ArgumentException( "The context is required.", "statParameters" );

      if( dummyResults == null )
        throw new ArgumentNullException( "dummyValue" );

      if( realResults == null )
        throw new ArgumentNullException( "realValue" );

      this.Context = statParameters.Context;
      this.Action = OperationCompletedAction.StatResult;
      this.StatParameters = statParameters;
      this.DummyStatResults = dummyResults;
      this.RealStatResults = realResults;
    }

    internal DataSourceContext Context
    {
      get;
      private set;
    }

    internal OperationCompletedAction Action
    {
      get;
      private set;
    }

    internal JumpMoveAndFetchResult<T> Operation
    {
      get;
      private set;
    }

    /// <summary>
    /// Each tuple pairs two T values.
    /// </summary>
    internal IList<System.Tuple<T, T>> Replacements
    {
      get;
      private set;
    }

    internal IList<T> Deletions
    {
      get;
      private set;
    }

    internal StatParameters StatParameters
    {
      get;
      private set;
    }

    internal StatResults DummyStatResults
    {
      get;
      private set;
    }

    internal StatResults RealStatResults
    {
      get;
      private set;
    }
  }
}
