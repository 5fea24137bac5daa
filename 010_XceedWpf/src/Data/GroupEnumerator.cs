/*
 * Assembles a grouping pipeline over a child enumerator of data paths: a level enumerator wraps
 * the child, a move enumerator wraps the level enumerator, and a context enumerator wraps the move
 * enumerator and becomes this enumerator's child. The base constructor gets null because the chain
 * is built in the body and assigned afterwards. The private accessors walk back down this chain
 * with casts, so changing the nesting order breaks them.
 */
using System;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  internal class GroupEnumerator :
    AsyncParentEnumerator<DataPath>
  {
    internal GroupEnumerator( IAsyncEnumerator<DataPath> childEnumerator, IContextualGroupDataHelper groupHelper )
      : base( null )
    {
      var levelEnumerator = new GroupLevelEnumerator( childEnumerator, groupHelper );
      var moveEnumerator = new GroupMoveEnumerator( levelEnumerator );
      var groupEnumerator = new GroupContextEnumerator( moveEnumerator, groupHelper );
      this.ChildEnumerator = groupEnumerator;
    }

    /// <summary>
    /// Reads and writes go straight to the level enumerator at the bottom of the chain.
    /// </summary>
    internal Func<DataSourceContext, DataPath, DataPath> CachedPathProvider
    {
      get
      {
        return this.LevelEnumerator.CachedPathProvider;
      }
      set
      {
        this.LevelEnumerator.CachedPathProvider = value;
      }
    }

    private GroupContextEnumerator ContextEnumerator
    {
      get
      {
        return ( GroupContextEnumerator )this.ChildEnumeratorTyped;
      }
    }

    private GroupMoveEnumerator MoveEnumerator
    {
      get
      {
        return ( GroupMoveEnumerator )this.ContextEnumerator.ChildEnumeratorTyped;
      }
    }

    private GroupLevelEnumerator LevelEnumerator
    {
      get
      {
        return ( GroupLevelEnumerator )this.MoveEnumerator.ChildEnumerator;
      }
    }

    private static readonly Guid JumpMoveAndFetchCallId = DataUtils.CreateCallId();
    /// <summary>
    /// Supplies the IGroupEnumerator calls the context enumerator needs by forwarding group item
    /// counts and base item fetches to the level enumerator.
    /// </summary>
    private class GroupMoveEnumerator : MoveConverterEnumerator<DataPath>, IGroupEnumerator
    {
      internal GroupMoveEnumerator( GroupLevelEnumerator childEnumerator )
        : base( childEnumerator )
      {
      }

      private GroupLevelEnumerator GroupLevelEnumerator
      {
        get
        {
          return ( GroupLevelEnumerator )this.ChildEnumerator;
        }
      }

      /// <summary>
      /// True only for a non-zero, non-approximate move when the level enumerator reports that the
      /// group context adds or removes items.
      /// </summary>
      protected override bool ConvertMoveForRequest( JumpMoveAndFetchParameters parameters )
      {
        return ( ( parameters.ExpectedMoveCount != 0L ) && !parameters.ApproximateMove && GroupLevelEnumerator.AddOrRemoveItems( parameters.Context.GroupContext ) );
      }

      public IAsyncResult BeginGroupItemCount( DataSourceContext context, DataPath groupPath, AsyncCallback userCallback, object asyncState )
      {
        return this.GroupLevelEnumerator.BeginGroupItemCount( context, groupPath, userCallback, asyncState );
      }

      public EstimateInt64 EndGroupItemCount( IAsyncResult asyncResult )
      {
        return this.GroupLevelEnumerator.EndGroupItemCount( asyncResult );
      }

      public IAsyncResult BeginGetBaseItems( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState )
      {
        return this.GroupLevelEnumerator.BeginGetBaseItems( parameters, userCallback, asyncState );
      }

      public JumpMoveAndFetchResult<DataPath> EndGetBaseItems( JumpMoveAndFetchAsyncResult jumpMoveAndFetchAsyncResult )
      {
        return this.GroupLevelEnumerator.EndGetBaseItems( jumpMoveAndFetchAsyncResult );
      }
    }
  }
}
