/*
 * Holds the state of one drag: the dragged element, an optional root, the sibling elements, the
 * configuration, a data payload, the cursor choices and the lifecycle events. Assigning the
 * configuration copies its cursor settings into the context. FreezeDragContext locks Data and the
 * sibling collection, after which changing either throws InvalidOperationException. Changes to the
 * siblings are reported as a PropertyChanged for SiblingsCount.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace Xceed.Wpf.DragDrop
{
	public sealed class DragDropContext : DependencyObject, INotifyPropertyChanged
	{
		#region Members

		/// <summary>
		/// Wraps the siblings so that changes can be blocked once the context is frozen.
		/// </summary>
		private SiblingsCollection m_siblingCollection;
		private object m_data;
		private DraggedElementConfiguration m_configuration;

		#endregion

		#region Constructors

		/// <summary>
		/// Rejects a null element or configuration. Siblings are copied into a new collection, and
		/// the configuration is assigned last so its cursor settings are copied.
		/// </summary>
		public DragDropContext( FrameworkElement draggedElement, DraggedElementConfiguration configuration, IEnumerable<FrameworkElement> siblingDraggedElements )
		{
			if( draggedElement == null )
				throw new System.ArgumentNullException("draggedElement");
			if( configuration == null )
				throw new System.ArgumentNullException("configuration");

			this.DraggedElement = draggedElement;
			m_siblingCollection = new SiblingsCollection( siblingDraggedElements );
			m_siblingCollection.CollectionChanged += new NotifyCollectionChangedEventHandler( this.OnSiblingsCollectionChanged );
			this.Configuration = configuration;
		}

		/// <summary>
		/// Without siblings, the collection starts empty rather than null.
		/// </summary>
		public DragDropContext( FrameworkElement draggedElement, DraggedElementConfiguration configuration )
			: this( draggedElement, configuration, null )
		{
		}

		/// <summary>
		/// Data is set before any freeze can happen, so the frozen check passes here.
		/// </summary>
		public DragDropContext( FrameworkElement draggedElement, FrameworkElement draggedElementRoot, IEnumerable<FrameworkElement> siblingDraggedElements, DraggedElementConfiguration configuration, object data )
			: this( draggedElement, configuration, siblingDraggedElements )
		{
			this.DraggedElementRoot = draggedElementRoot;
			this.Data = data;
		}

		#endregion

		#region Public Properties

		#region CurrentDropTarget Property

		/// <summary>
		/// The current drop target for this <see cref="DragDropContext"/>
		/// </summary>
		public IDropTarget CurrentDropTarget
		{
			get
			{
				// Non-null only while a drag is active and this context is the one DragDropManager
				// is running.
				if( DragDropManager.IsDragActive && ( DragDropManager.CurrentDragDropContext == this ) )
				{
					return DragDropManager.DraggedOverReference;
				}
				else
				{
					return null;
				}
			}
		}

		#endregion

		#region LastMouseMoveEventArgs Property

		/// <summary>
		/// The last <see cref="MouseEventArgs"/> received
		/// </summary>
		public MouseEventArgs LastMouseMoveEventArgs
		{
			get;
			internal set;
		}

		#endregion

		#region MouseOffset Property

		public Point MouseOffset
		{
			get;
			internal set;
		}

		#endregion

		#region Configuration Property

		public DraggedElementConfiguration Configuration
		{
			get
			{
				return m_configuration;
			}
			internal set
			{
				// Assigning the same instance copies nothing. A new instance overwrites any cursor
				// values that were set directly on the context.
				if( m_configuration != value )
				{
					m_configuration = value;
					this.CanDropCursor = m_configuration.CanDropCursor;
					this.NoDropCursor = m_configuration.NoDropCursor;
					this.NoDropCursorTemplate = m_configuration.NoDropCursorTemplate;
					this.CanDropCursorTemplate = m_configuration.CanDropCursorTemplate;
				}
			}
		}

		#endregion

		#region ParentDragContext Attached DependencyProperty

		/// <summary>
		/// Set on each presenter in the drag popup so its content can reach the context.
		/// </summary>
		public static readonly DependencyProperty ParentDragContextProperty =
			DependencyProperty.RegisterAttached( "ParentDragContext", typeof( DragDropContext ), typeof( DragDropContext ), new PropertyMetadata( null ) );

		public static DragDropContext GetParentDragContext( DependencyObject obj )
		{
			return ( DragDropContext )obj.GetValue( ParentDragContextProperty );
		}

		internal static void SetParentDragContext( DependencyObject obj, DragDropContext value )
		{
			obj.SetValue( ParentDragContextProperty, value );
		}

		#endregion

		#region CanDropCursor Property

		public DragDropCursor CanDropCursor
		{
			get;
			set;
		}

		#endregion

		#region CanDropCursorTemplate Property

		public DataTemplate CanDropCursorTemplate
		{
			get;
			set;
		}

		#endregion

		#region NoDropCursor Property

		public DragDropCursor NoDropCursor
		{
			get;
			set;
		}

		#endregion

		#region NoDropCursorTemplate Property

		public DataTemplate NoDropCursorTemplate
		{
			get;
			set;
		}

		#endregion

		#region DraggedElement Property

		public FrameworkElement DraggedElement
		{
			get;
			internal set;
		}

		#endregion

		#region DraggedElementRoot Property

		public FrameworkElement DraggedElementRoot
		{
			get;
			internal set;
		}

		#endregion

		#region SiblingDraggedElements Property

		public SiblingsCollection SiblingDraggedElements
		{
			get
			{
				return m_siblingCollection;
			}
		}

		/// <summary>
		/// Relayed as a SiblingsCount change, since that property's value comes from the
		/// collection.
		/// </summary>
		private void OnSiblingsCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
		{
			this.OnPropertyChanged( "SiblingsCount" );
		}

		#endregion

		#region SiblingsCount Property

		public int SiblingsCount
		{
			get
			{
				return m_siblingCollection.Count;
			}
		}

		#endregion

		#region Data Property

		public object Data
		{
			get
			{
				return m_data;
			}
			set
			{
				// The frozen check runs before the comparison, so after a freeze even assigning
				// the current value throws.
				VerifyFrozen();

				// Reference comparison, so an equal but distinct object still replaces the stored
				// value.
				if( value != m_data )
				{
					m_data = value;
				}
			}
		}

		#endregion

		#region IsFrozen Property

		/// <summary>
		/// Only ever goes from false to true; nothing unfreezes a context.
		/// </summary>
		internal bool IsFrozen
		{
			get;
			private set;
		}

		#endregion

		#endregion

		#region Public Events

		public event EventHandler<DragDropCancelEventArgs> DragStarting;

		internal void OnDragStarting( DragDropCancelEventArgs e )
		{
			if( this.DragStarting != null )
			{
				this.DragStarting( this, e );
			}
		}

		public event EventHandler DragStarted;

		internal void OnDragStarted()
		{
			if( this.DragStarted != null )
			{
				this.DragStarted( this, EventArgs.Empty );
			}
		}

		public event EventHandler<DragDropMoveEventArgs> DragMove;

		internal void OnDragMove( DragDropMoveEventArgs e )
		{
			if( this.DragMove != null )
			{
				this.DragMove( this, e );
			}
		}

		public event EventHandler<DragDropEventArgs> DragCompleted;

		internal void OnDragCompleted( DragDropEventArgs e )
		{
			if( this.DragCompleted != null )
			{
				this.DragCompleted( this, e );
			}
		}

		public event EventHandler<DragDropEventArgs> DragAborted;

		internal void OnDragAborted( DragDropEventArgs e )
		{
			if( this.DragAborted != null )
			{
				this.DragAborted( this, e );
			}
		}

		/// <summary>
		/// Declared as a plain delegate field rather than an event, so outside code can assign or
		/// invoke it as well as add handlers.
		/// </summary>
		public EventHandler<DragDropEventArgs> DragPaused;

		internal void OnDragPaused( DragDropEventArgs e )
		{
			if( this.DragPaused != null )
			{
				this.DragPaused( this, e );
			}
		}

		public event EventHandler<DragDropEventArgs> DragResumed;

		internal void OnDragResumed( DragDropEventArgs e )
		{
			if( this.DragResumed != null )
			{
				this.DragResumed( this, e );
			}
		}
		#endregion //Public Events

		#region Interface
		/// <summary>
		/// Chooses between the two cursors copied from the configuration, or set afterwards,
		/// according to whether a drop is allowed.
		/// </summary>
		internal DragDropCursor GetCursor( bool canDrop )
		{
			if( canDrop )
				return this.CanDropCursor;
			else
				return this.NoDropCursor;
		}

		internal DataTemplate GetCustomCursorTemplate( bool canDrop )
		{
			if( canDrop )
				return CanDropCursorTemplate;
			else
				return NoDropCursorTemplate;
		}
		#endregion Interface

		/// <summary>
		/// Locks both the Data property and the sibling collection in one call.
		/// </summary>
		internal void FreezeDragContext()
		{
			this.Freeze();
			m_siblingCollection.Freeze();
		}

		private void Freeze()
		{
			this.IsFrozen = true;
		}

		private void VerifyFrozen()
		{
			if( this.IsFrozen )
			{
				throw new InvalidOperationException( "An attempt was made to modify the Data property of the DragDropContext after the drag-drop operation has started." );
			}
		}

		#region Public Classes

		/// <summary>
		/// List of sibling elements over an ObservableCollection. Reads always work; every mutating
		/// member throws once frozen; change events are forwarded with this collection as the
		/// sender.
		/// </summary>
		public class SiblingsCollection : IList<FrameworkElement>, INotifyCollectionChanged
		{
			#region Members

			private ObservableCollection<FrameworkElement> m_innerCollection;

			#endregion

			#region Constructors

			internal SiblingsCollection( IEnumerable<FrameworkElement> startingElements )
			{
				m_innerCollection = new ObservableCollection<FrameworkElement>();

				if( startingElements != null )
				{
					foreach( FrameworkElement element in startingElements )
					{
						m_innerCollection.Add( element );
					}
				}

				// Subscribed after the initial fill, so copying the starting elements raises no
				// change events.
				m_innerCollection.CollectionChanged += new NotifyCollectionChangedEventHandler( OnInnerCollectionChanged );
			}

			#endregion

			#region Public Properties

			#region IsFrozen Property

			internal bool IsFrozen
			{
				get;
				private set;
			}

			#endregion

			#endregion

			#region Internal Methods

			internal void Freeze()
			{
				this.IsFrozen = true;
			}

			#endregion

			#region Private Methods

			private void VerifyFrozen()
			{
				if( this.IsFrozen )
				{
					throw new InvalidOperationException( "An attempt was made to modify the SiblingDraggedElements collection after the drag-drop operation has started." );
				}
			}

			#endregion

			#region Public Events

			/// <summary>
			/// Re-raised with this wrapper as the sender instead of the inner collection.
			/// </summary>
			private void OnInnerCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
			{
				if( this.CollectionChanged != null )
				{
					this.CollectionChanged( this, e );
				}
			}

			#endregion

			#region IList<FrameworkElement> Members

			public int IndexOf( FrameworkElement item )
			{
				return m_innerCollection.IndexOf( item );
			}

			public void Insert( int index, FrameworkElement item )
			{
				this.VerifyFrozen();
				m_innerCollection.Insert( index, item );
			}

			public void RemoveAt( int index )
			{
				this.VerifyFrozen();
				m_innerCollection.RemoveAt( index );
			}

			public FrameworkElement this[ int index ]
			{
				get
				{
					return m_innerCollection[ index ];
				}
				set
				{
					this.VerifyFrozen();
					m_innerCollection[ index ] = value;
				}
			}

			#endregion

			#region ICollection<FrameworkElement> Members

			public void Add( FrameworkElement item )
			{
				this.VerifyFrozen();
				m_innerCollection.Add( item );
			}

			public void Clear()
			{
				this.VerifyFrozen();
				m_innerCollection.Clear();
			}

			public bool Contains( FrameworkElement item )
			{
				return m_innerCollection.Contains( item );
			}

			public void CopyTo( FrameworkElement[] array, int arrayIndex )
			{
				m_innerCollection.CopyTo( array, arrayIndex );
			}

			public int Count
			{
				get
				{
					return m_innerCollection.Count;
				}
			}

			public bool IsReadOnly
			{
				get
				{
					// Reports read-only exactly when frozen.
					return this.IsFrozen;
				}
			}

			public bool Remove( FrameworkElement item )
			{
				// The check comes first, so after a freeze even removing an absent item throws.
				this.VerifyFrozen();
				return m_innerCollection.Remove( item );
			}

			#endregion

			#region IEnumerable<FrameworkElement> Members

			public IEnumerator<FrameworkElement> GetEnumerator()
			{
				return m_innerCollection.GetEnumerator();
			}

			#endregion

			#region Events

			public event NotifyCollectionChangedEventHandler CollectionChanged;

			#endregion

			#region IEnumerable Members

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return m_innerCollection.GetEnumerator();
			}

			#endregion
		}

		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged( string propertyName )
		{
			if( this.PropertyChanged != null )
			{
				this.PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
			}
		}
		#endregion
	}
}
