/*
 * Records the DataPaths that have been explicitly expanded or collapsed, in two lists. Adding a
 * path to one list removes it from the other, so the Add methods never leave a path in both. A
 * path in neither list is unrecorded, so IsExpanded and IsCollapsed can both return false for it.
 */
using System;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
	internal class ExpansionStateCollection
	{
		private List<DataPath> m_collapsedItemsCollection = new List<DataPath>();
		private List<DataPath> m_expandedItemsCollection = new List<DataPath>();
		
		public bool ContainsItems
		{
			get
			{
				return ( this.ContainsCollapsedItems || this.ContainsExpandedItems );
			}
		}

		public bool ContainsCollapsedItems
		{
			get
			{
				return ( m_collapsedItemsCollection.Count > 0 );
			}
		}
		
		public bool ContainsExpandedItems
		{
			get
			{
				return ( m_expandedItemsCollection.Count > 0 );
			}
		}

		public void AddExpandedItem( DataPath item )
		{
			// A path that is already present is ignored, so the list holds no duplicates. Lookups
			// use List.Contains, which is linear and depends on DataPath equality.
			if( !m_expandedItemsCollection.Contains( item ) )
			{
				m_expandedItemsCollection.Add( item );
				m_collapsedItemsCollection.Remove( item );
			}
		}

		public void AddCollapsedItem( DataPath item )
		{
			if( !m_collapsedItemsCollection.Contains( item ) )
			{
				m_collapsedItemsCollection.Add( item );
				m_expandedItemsCollection.Remove( item );
			}
		}

		/// <summary>
		/// Only drops the path from this list and does not mark it collapsed. The path becomes
		/// unrecorded.
		/// </summary>
		public void RemoveExpandedItem( DataPath item )
		{
			m_expandedItemsCollection.Remove( item );
		}

		public void RemoveCollapsedItem( DataPath item )
		{
			m_collapsedItemsCollection.Remove( item );
		}
		
		public void Clear()
		{
			m_expandedItemsCollection.Clear();
			m_collapsedItemsCollection.Clear();
		}

		public bool IsExpanded( DataPath item )
		{
			return m_expandedItemsCollection.Contains( item );
		}

		public bool IsCollapsed( DataPath item )
		{
			return m_collapsedItemsCollection.Contains( item );
		}
	}
}
