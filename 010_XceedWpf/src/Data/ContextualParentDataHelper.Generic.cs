/*
 * Base for one level in a chain of data helpers: each level works with its own element type and
 * delegates to a child level that works with the next type down. Calls arriving with a
 * TParentElement are converted back to TChildElement with the abstract ConvertBack and then
 * forwarded. DeepConvert runs the other way: the child turns a raw value into a TChildElement,
 * then Convert lifts it to this level. Comparisons against SourcePosition values handle
 * before-first, after-last and item positions at this level and forward the rest.
 */
using System;
using System.Diagnostics;

namespace Xceed.Wpf.Data
{
  [DebuggerStepThrough]
  internal abstract class ContextualParentDataHelper<TParentElement, TChildElement, TGrandChildElement> : IContextualDataHelper<TChildElement, TParentElement>
  {
    private readonly IContextualDataHelper<TGrandChildElement, TChildElement> m_childDataHelper;
    public abstract TParentElement Convert( DataSourceContext context, TChildElement value );
    public abstract TChildElement ConvertBack( DataSourceContext context, TParentElement value );

    protected ContextualParentDataHelper( IContextualDataHelper<TGrandChildElement, TChildElement> childDataHelper )
    {
      if( childDataHelper == null )
        throw new ArgumentNullException( "childDataHelper" );

      m_childDataHelper = childDataHelper;
    }

    protected IContextualDataHelper<TGrandChildElement, TChildElement> ChildDataHelper
    {
      get
      {
        return m_childDataHelper;
      }
    }

    public virtual object GetMemberValue( DataSourceContext context, string propertyPath, TParentElement item )
    {
      TChildElement convertedItem = this.ConvertBack( context, item );
      return m_childDataHelper.GetMemberValue( context, propertyPath, convertedItem );
    }

    public virtual bool TryGetMemberValue( DataSourceContext context, string propertyPath, TParentElement item, out object value )
    {
      TChildElement convertedItem = this.ConvertBack( context, item );
      return m_childDataHelper.TryGetMemberValue( context, propertyPath, convertedItem, out value );
    }

    /// <summary>
    /// Runs bottom-up: the child converts first, then this level wraps the result.
    /// </summary>
    public virtual TParentElement DeepConvert( DataSourceContext context, object value )
    {
      TChildElement convertedValue = m_childDataHelper.DeepConvert( context, value );
      return this.Convert( context, convertedValue );
    }

    public virtual object DeepConvertBack( DataSourceContext context, TParentElement value )
    {
      TChildElement convertedValue = this.ConvertBack( context, value );
      return m_childDataHelper.DeepConvertBack( context, convertedValue );
    }

    public virtual int Compare( DataSourceContext context, TParentElement firstItem, TParentElement secondItem )
    {
      TChildElement convertedFirstItem = this.ConvertBack( context, firstItem );
      TChildElement convertedSecondItem = this.ConvertBack( context, secondItem );
      return m_childDataHelper.Compare( context, convertedFirstItem, convertedSecondItem );
    }

    /// <summary>
    /// A before-first position sorts ahead of every item, so the item compares greater (1); an
    /// after-last position gives -1. An ItemPosition holds an element of this level and is compared
    /// as an item, while any other position goes to the child together with the converted item.
    /// </summary>
    public virtual int Compare( DataSourceContext context, TParentElement item, SourcePosition position )
    {
      if( position.IsBeforeFirst )
      {
        return 1;
      }
      else if( position.IsAfterLast )
      {
        return -1;
      }

      ItemPosition itemPosition = position as ItemPosition;
      if( itemPosition != null )
      {
        return this.Compare( context, item, ( TParentElement )itemPosition.Item ); 
      }

      TChildElement convertedItem = this.ConvertBack( context, item );
      return m_childDataHelper.Compare( context, convertedItem, position );
    }

    /// <summary>
    /// Mirror of the item-versus-position comparison, negated so that argument order is respected.
    /// </summary>
    public int Compare( DataSourceContext context, SourcePosition position, TParentElement item )
    {
      return -this.Compare( context, item, position );
    }

    /// <summary>
    /// Positions that are the same instance are equal. A first position that is before-first or
    /// after-last decides the result on its own. An item in either argument is routed to the
    /// item-versus-position overloads, which also handle the other argument's boundaries, and two
    /// non-item positions go to the child.
    /// </summary>
    public int Compare( DataSourceContext context, SourcePosition firstPosition, SourcePosition secondPosition )
    {
      if( object.ReferenceEquals( firstPosition, secondPosition ) )
        return 0;
      
      if( firstPosition.IsBeforeFirst )
      {
        return -1;
      }
      else if( firstPosition.IsAfterLast )
      {
        return 1;
      }

      ItemPosition firstItemPosition = firstPosition as ItemPosition;
      if( firstItemPosition != null )
      {
        return this.Compare( context, ( TParentElement )firstItemPosition.Item, secondPosition );
      }

      ItemPosition secondItemPosition = secondPosition as ItemPosition;
      if( secondItemPosition != null )
      {
        return this.Compare( context, firstPosition, ( TParentElement )secondItemPosition.Item );
      }

      return m_childDataHelper.Compare( context, firstPosition, secondPosition );
    }

    /// <summary>
    /// These are member values rather than elements of this level, so they pass to the child
    /// unconverted.
    /// </summary>
    public int Compare( DataSourceContext context, string propertyPath, object firstValue, object secondValue )
    {
      return m_childDataHelper.Compare( context, propertyPath, firstValue, secondValue );
    }

    public virtual void Invalidate( DataSourceContext context, TParentElement item )
    {
      TChildElement convertedItem = this.ConvertBack( context, item );
      m_childDataHelper.Invalidate( context, convertedItem );
    }
  }
}
