/*
 * Wraps another data source provider and hands nearly all of its work to that child: capability
 * flags, element type, primary key information, query Begin/End pairs, invalidation, item wrapping
 * and added/removed notifications. Change notifications go the other way. The child's
 * DataSourceChanged events reach this provider through a weak-event listener and are raised again
 * as this provider's own events. Buffer configuration is the one piece of state it may own. If the
 * child implements IBufferConfigurable, the setting lives on the child. Otherwise it is held here
 * and may start with a DynamicBufferConfiguration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Xceed.Wpf.Data.Stats;
using Xceed.Wpf.Data.Utils;

namespace Xceed.Wpf.Data
{
    /// <summary>
    /// Passes its capabilities and queries through to the child provider, so a subclass only
    /// overrides the parts it needs to change, such as OnChildDataSourceChanged.
    /// </summary>
    public class ParentDataSourceProvider : DataSourceProvider, IBufferConfigurable
    {
        /// <summary>
        /// Used only when the child is not IBufferConfigurable; in that case the
        /// BufferConfiguration property reads and writes this field.
        /// </summary>
        private BufferConfiguration m_bufferConfiguration;
        /// <summary>
        /// Set once in the constructor and never null afterwards, so members that read it do not
        /// check for null.
        /// </summary>
        private DataSourceProvider m_childDataSourceProvider;
        /// <summary>
        /// Kept in a field so the listener stays reachable as long as this provider does, rather
        /// than only through its registration with DataSourceChangedEventManager.
        /// </summary>
        private DataSourceChangedEventListener m_childDataSourceChangedEventListener;

        #region Constructor

        /// <summary>
        /// Internal, so only code in this assembly can create a wrapper, and only around an
        /// existing, non-null provider.
        /// </summary>
        internal ParentDataSourceProvider( DataSourceProvider dataSourceProvider )
        {
            if( dataSourceProvider == null )
              throw new ArgumentNullException( "dataSourceProvider" );

            // The child must be assigned before the IsBufferingAllowed check below, because that
            // property reads the child.
            m_childDataSourceProvider = dataSourceProvider;

            // The listener calls the virtual OnChildDataSourceChanged, so a subclass override
            // receives every child change event.
            m_childDataSourceChangedEventListener = new DataSourceChangedEventListener( this.OnChildDataSourceChanged );
            DataSourceChangedEventManager.AddListener( dataSourceProvider, m_childDataSourceChangedEventListener );

            // It may be possible that child prolonger becomes bufferable after its constructor was called. However we 
            // consider such cases as special ones. So buffer configuration will be checked only once, during this construction.
            if( !( dataSourceProvider is IBufferConfigurable ) )
            {
              // IsBufferingAllowed is the child's answer, so a child that forbids buffering leaves
              // this wrapper with no configuration (null).
              m_bufferConfiguration = ( this.IsBufferingAllowed ) ? new DynamicBufferConfiguration() : null;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Like the other capability flags below, this is read from the child on each access rather
        /// than cached, so it tracks any change in the child.
        /// </summary>
        [BindableAttribute( false )]
        public override bool CanCount
        {
            get
            {
                return m_childDataSourceProvider.CanCount;
            }
        }

        [BindableAttribute( false )]
        public override bool CanGroupCount
        {
            get
            {
                return m_childDataSourceProvider.CanGroupCount;
            }
        }

        [BindableAttribute( false )]
        public override bool CanCalculateStats
        {
            get
            {
                return m_childDataSourceProvider.CanCalculateStats;
            }
        }

        [BindableAttribute( false )]
        public override bool CanFilter
        {
            get
            {
                return m_childDataSourceProvider.CanFilter;
            }
        }

        [BindableAttribute( false )]
        public override bool CanJump
        {
            get
            {
                return m_childDataSourceProvider.CanJump;
            }
        }

        [BindableAttribute( false )]
        public override bool CanFilterGroup
        {
            get
            {
                return m_childDataSourceProvider.CanFilterGroup;
            }
        }

        [BindableAttribute( false )]
        public override bool CanJumpToItem
        {
            get
            {
                return m_childDataSourceProvider.CanJumpToItem;
            }
        }

        [BindableAttribute( false )]
        public override bool CanSkip
        {
            get
            {
                return m_childDataSourceProvider.CanSkip;
            }
        }

        /// <summary>
        /// Gets or sets the defintion of item buffering. This property is used by the framework if the item buffering is not enabled by the prolonger.
        /// </summary>
        public BufferConfiguration BufferConfiguration
        {
            // A configurable child takes precedence, and then the local field is ignored even if
            // it holds a value.
            get
            {
                IBufferConfigurable prolonger = m_childDataSourceProvider as IBufferConfigurable;

                if( prolonger != null )
                    return prolonger.BufferConfiguration;

                return m_bufferConfiguration;
            }
            set
            {
                // Writes follow the same rule as reads, so a value set here is visible through the
                // child's own BufferConfiguration when the child is configurable.
                IBufferConfigurable prolonger = m_childDataSourceProvider as IBufferConfigurable;

                if( prolonger != null )
                {
                    prolonger.BufferConfiguration = value;
                }
                else
                {
                    if( value != m_bufferConfiguration )
                    {
                        m_bufferConfiguration = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gives subclasses direct access to the wrapped provider, for example to query it in an
        /// OnChildDataSourceChanged override.
        /// </summary>
        protected DataSourceProvider ChildDataSourceProvider
        {
            get
            {
                return m_childDataSourceProvider;
            }
        }

        #endregion

        #region Internal Properties

        protected internal override Type ElementType
        {
            get
            {
                return m_childDataSourceProvider.ElementType;
            }
        }

        internal override bool CanSort
        {
            get
            {
                return m_childDataSourceProvider.CanSort;
            }
        }

        internal override bool CanFilterPredicate
        {
            get
            {
                return m_childDataSourceProvider.CanFilterPredicate;
            }
        }

        internal override bool CanJumpToDeletedItem
        {
            get
            {
                return m_childDataSourceProvider.CanJumpToDeletedItem;
            }
        }

        internal IEnumerable<SortDescription> PrimaryKeyInfo
        {
            get
            {
                return m_childDataSourceProvider.PrimaryKeyInfo;
            }
        }

        internal override bool IsAsynchronous
        {
            get
            {
                return m_childDataSourceProvider.IsAsynchronous;
            }
        }

        internal override bool IsBufferingAllowed
        {
            get
            {
                return m_childDataSourceProvider.IsBufferingAllowed;
            }
        }

        internal override bool IsCachingAllowed
        {
            get
            {
                return m_childDataSourceProvider.IsCachingAllowed;
            }
        }

        internal override bool IsPrimaryKeyVolatile
        {
            get
            {
                return m_childDataSourceProvider.IsPrimaryKeyVolatile;
            }
        }

        #endregion

        #region DataSourceProvider Overrides

        protected override IEnumerable<SortDescription> GetPrimaryKeyInfo()
        {
            return m_childDataSourceProvider.PrimaryKeyInfo;
        }

        protected override void Initialize()
        {
            // Initialization is passed on with this provider's Dispatcher, so the child is tied to
            // the same dispatcher as its wrapper.
            m_childDataSourceProvider.Init( Dispatcher );
        }

        /// <summary>
        /// Called from the weak-event listener for each DataSourceChanged event raised by the
        /// child. Overrides that skip the base call stop the event from reaching this provider's
        /// listeners.
        /// </summary>
        protected virtual void OnChildDataSourceChanged( DataSourceChangedEventArgs e )
        {
            // Forward all child data source changed events.
            OnDataSourceChanged( e );
        }

        /// <summary>
        /// The wrapper holds no data of its own to drop. Invalidation requests go to the child
        /// through InvalidateData below.
        /// </summary>
        protected override void OnInvalidateData()
        {
          // Do nothing by default.
        }

        protected override void OnInvalidateDataObjects( IEnumerable<ItemChangedDescription> itemsChanged )
        {
        }

        /// <summary>
        /// Items added through this provider are reported to the child, which owns the data.
        /// </summary>
        protected override void OnDataObjectsAdded( IEnumerable<object> itemsAdded )
        {
            m_childDataSourceProvider.NotifyItemsAdded( itemsAdded );
        }
        
        protected override void OnDataObjectsRemoved( IEnumerable<object> itemsRemoved )
        {
            m_childDataSourceProvider.NotifyItemsRemoved( itemsRemoved );
        }
        #endregion

        #region AsyncDataSourceProvider Overrides

        /// <summary>
        /// Each Begin is passed to the child's internal Begin method, and the IAsyncResult it
        /// returns is handed back unchanged. It must then be given to the matching End method of
        /// this class, which passes it to the child's End.
        /// </summary>
        internal override IAsyncResult BeginExecuteCountQueryCore( CountQueryParameters queryParameters, AsyncCallback callback, object state )
        {
            return m_childDataSourceProvider.BeginExecuteCountQueryInternal( queryParameters, callback, state );
        }

        internal override CountQueryResult EndExecuteCountQueryCore( IAsyncResult asyncResult )
        {
            return m_childDataSourceProvider.EndExecuteCountQueryInternal( asyncResult );
        }

        internal override IAsyncResult BeginExecuteDataQueryCore( DataQueryParameters queryParameters, AsyncCallback callback, object state )
        {
            return m_childDataSourceProvider.BeginExecuteDataQueryInternal( queryParameters, callback, state );
        }

        internal override DataQueryResult EndExecuteDataQueryCore( IAsyncResult asyncResult )
        {
            return m_childDataSourceProvider.EndExecuteDataQueryInternal( asyncResult );
        }

        internal override IAsyncResult BeginExecuteGroupCountQueryCore( GroupCountQueryParameters queryParameters, AsyncCallback callback, object state )
        {
            return m_childDataSourceProvider.BeginExecuteGroupCountQueryInternal( queryParameters, callback, state );
        }

        internal override GroupCountQueryResult EndExecuteGroupCountQueryCore( IAsyncResult asyncResult )
        {
            return m_childDataSourceProvider.EndExecuteGroupCountQueryInternal( asyncResult );
        }

        internal override IAsyncResult BeginExecuteStatQueryCore( StatQueryParameters queryParameters, AsyncCallback callback, object state )
        {
            return m_childDataSourceProvider.BeginExecuteStatQueryInternal( queryParameters, callback, state );
        }

        internal override StatQueryResult EndExecuteStatQueryCore( IAsyncResult asyncResult )
        {
            return m_childDataSourceProvider.EndExecuteStatQueryInternal( asyncResult );
        }

        #endregion

        #region Internal Methods

        internal override IEnumerable<FilterOperator> SupportedFilterOperators( Type dataType )
        {
            return m_childDataSourceProvider.SupportedFilterOperators( dataType );
        }

        internal override IEnumerable<Type> SupportedStatFunctions( Type dataType )
        {
            return m_childDataSourceProvider.SupportedStatFunctions( dataType );
        }

        internal override bool IsStatFunctionSupportedNatively( Stats.StatFunction statFunction )
        {
            return m_childDataSourceProvider.IsStatFunctionSupportedNatively( statFunction );
        }

        internal override bool IsSortOrderSupported( IEnumerable<SortDescription> sortOrder )
        {
            return m_childDataSourceProvider.IsSortOrderSupported( sortOrder );
        }

        internal override bool FindElementMemberType( string memberName, out Type type )
        {
            return m_childDataSourceProvider.FindElementMemberType( memberName, out type );
        }

        /// <summary>
        /// Checks this provider's CanJump first, which is the child's CanJump. When it is false the
        /// answer is false without asking the child about the specific sort properties.
        /// </summary>
        internal override bool CanJumpTo( IEnumerable<SortDescription> properties )
        {
            if( !this.CanJump )
                return false;

            return m_childDataSourceProvider.CanJumpTo( properties );
        }

        #endregion

        #region Internal overrided Methods

        /// <summary>
        /// Combines the page size set on this provider with the child's, counting only positive
        /// values as set. For example, 50 here and 100 on the child give 50; 0 here and 100 on the
        /// child give 100; 50 here and 0 on the child give 50. If neither is positive, the child's
        /// value is returned as it stands, even if it is 0 or negative.
        /// </summary>
        internal override int GetPageSize() {
            int overridedPageSize = base.GetPageSize();
            int childPageSize = m_childDataSourceProvider.GetPageSize();

            if (overridedPageSize > 0 && childPageSize > 0)
                return Math.Min(overridedPageSize, childPageSize);

            if (overridedPageSize > 0)
                return overridedPageSize;

            return childPageSize;
        }

        #endregion

        #region Internal Not Supported Methods

        /// <summary>
        /// Sealed and empty, so stat calculation state is neither checked nor tracked at this level
        /// and subclasses cannot change that.
        /// </summary>
        internal sealed override void CheckIfStatFunctionIsInCalculation( StatFunction statFunction )
        {
        }

        internal sealed override void SetStatFunctionCalculationState( StatFunction statFunction, bool inCalculation )
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Invalidation is passed to the child instead of running the base behaviour here, so the
        /// child decides what to discard. Changes it reports return through the listener.
        /// </summary>
        internal override void InvalidateData()
        {
            m_childDataSourceProvider.InvalidateData();
        }

        internal override void InvalidateDataItem( IEnumerable<ItemChangedDescription> itemsChanged )
        {
            m_childDataSourceProvider.InvalidateDataItem( itemsChanged );
        }

        /// <summary>
        /// Wrapping and unwrapping use the child's RawDataItem format, so items move between
        /// wrapper and child unchanged.
        /// </summary>
        internal override bool TryWrapDataObject( object item, out RawDataItem dataItem )
        {
            return m_childDataSourceProvider.TryWrapDataObject( item, out dataItem );
        }

        internal override bool TryUnwrapDataObject( RawDataItem dataItem, out object item )
        {
            return m_childDataSourceProvider.TryUnwrapDataObject( dataItem, out item );
        }

        internal override bool TryUnwrapLayer( RawDataItem dataItem, out object item )
        {
            return m_childDataSourceProvider.TryUnwrapLayer( dataItem, out item );
        }

        #endregion

        #region DataSourceChangedEventListener Class

        /// <summary>
        /// Adapts the weak-event callback interface to a plain delegate, so the provider is reached
        /// through OnChildDataSourceChanged rather than by implementing ISLWeakEventListener
        /// itself.
        /// </summary>
        class DataSourceChangedEventListener : ISLWeakEventListener
        {
            Action<DataSourceChangedEventArgs> m_dataSourceChangedAction;

            internal DataSourceChangedEventListener( Action<DataSourceChangedEventArgs> dataSourceChangedAction )
            {
                m_dataSourceChangedAction = dataSourceChangedAction;
            }

            bool ISLWeakEventListener.ReceiveWeakEvent( Type managerType, object sender, EventArgs e )
            {
                // Returns true only for events from DataSourceChangedEventManager that carry
                // DataSourceChangedEventArgs. Any other manager or argument type is reported as
                // not handled (false), and the delegate is not invoked.
                if( managerType == typeof( DataSourceChangedEventManager ) )
                {
                    DataSourceChangedEventArgs args = e as DataSourceChangedEventArgs;

                    if( args != null )
                    {
                        m_dataSourceChangedAction( args );

                        return true;
                    }
                }

                return false;
            }
        }
        #endregion
    }
}
