/*
 * Adds group operations to the DataPath parent-helper layer. IsGroupPath, GetGroupPath and
 * CreateSortPosition each map the path back through ConvertBack and forward it to the child group
 * helper. Convert and ConvertBack are identity here, so the child receives the same path unless a
 * subclass overrides them.
 */
using System;
using System.Diagnostics;

namespace Xceed.Wpf.Data
{
  [DebuggerStepThrough]
  internal abstract class ContextualGroupParentDataHelper : ContextualParentDataHelper, IContextualGroupDataHelper
  {
    /// <summary>
    /// Kept with its group interface type so group calls can be forwarded without a cast; the base
    /// class is given the same instance.
    /// </summary>
    private readonly IContextualGroupDataHelper m_childDataHelper;

    protected ContextualGroupParentDataHelper( IContextualGroupDataHelper childDataHelper )
      : base( childDataHelper )
    {
      if( childDataHelper == null )
        throw new ArgumentNullException( "childDataHelper" );

      m_childDataHelper = childDataHelper;
    }

    protected IContextualGroupDataHelper ChildDataHelper
    {
      get
      {
        return m_childDataHelper;
      }
    }

    public override DataPath Convert( DataSourceContext context, DataPath value )
    {
      return value;
    }

    public override DataPath ConvertBack( DataSourceContext context, DataPath value )
    {
      return value;
    }

    /// <summary>
    /// The path is mapped back to the child's form before forwarding, so overriding ConvertBack
    /// changes what every group call sees.
    /// </summary>
    public virtual bool IsGroupPath( DataSourceContext context, DataPath item )
    {
      DataPath convertedItem = this.ConvertBack( context, item );
      return m_childDataHelper.IsGroupPath( context, convertedItem );
    }

    public virtual DataPath GetGroupPath( DataSourceContext context, DataPath item )
    {
      DataPath convertedItem = this.ConvertBack( context, item );
      return m_childDataHelper.GetGroupPath( context, convertedItem );
    }

    public virtual SortPosition CreateSortPosition( DataSourceContext context, DataPath item, StartPosition startPosition )
    {
      DataPath convertedItem = this.ConvertBack( context, item );
      return m_childDataHelper.CreateSortPosition( context, convertedItem, startPosition );
    }
  }
}
