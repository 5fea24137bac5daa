/*
 * Keeps a list of operations that depend on a parent dummy item, each with an operation index, an
 * offset, an approximate-offset flag and a hard/soft flag. AddDependent records entries.
 * HaveHardDependenceOn and RemoveDependentOperations match entries against a dummy through a
 * checker delegate supplied by the caller, so the meaning of a match belongs to that delegate.
 * Removal pulls out every matching entry and sorts it into a hard list or a soft list.
 * DependentOperationInfo is the read-only value carried by each entry.
 */
using System;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
	internal class DependenceInformation<T>
	{
		private List<DependentOperationInfo<T>> m_dependenceInformation;

		public DependenceInformation()
		{
			m_dependenceInformation = new List<DependentOperationInfo<T>>();
		}

		public bool IsEmpty
		{
			get
			{
				return m_dependenceInformation.Count == 0;
			}
		}

		/// <summary>
		/// Every matching entry is removed from the list. When the output list for its kind is
		/// null, the entry is simply discarded.
		/// </summary>
		public void RemoveDependentOperations( T dummy, DummyDependenceChecker<T> dependenceChecker,
			IList<DependentOperationInfo<T>> softDependentOperations, IList<DependentOperationInfo<T>> hardDependentOperations )
		{
			for( int i = 0; i < m_dependenceInformation.Count; i++ )
			{
				DependentOperationInfo<T> dependentOperationInfo = m_dependenceInformation[ i ];
				if( dependenceChecker( dependentOperationInfo.ParentItem, dummy ) )
				{
					if( dependentOperationInfo.HardDependence && hardDependentOperations != null )
					{
						hardDependentOperations.Add( dependentOperationInfo );
					}
					else if( ! dependentOperationInfo.HardDependence && softDependentOperations != null )
					{
						softDependentOperations.Add( dependentOperationInfo );
					}

					// The decrement makes up for RemoveAt shifting later entries down. If entries
					// 0 and 1 both match, removing 0 sets i to -1, the loop raises it to 0, and
					// the former entry 1 is checked.
					m_dependenceInformation.RemoveAt( i );
					i--;
				}
			}
		}

		/// <summary>
		/// Soft entries never count. The scan stops at the first hard entry the checker matches.
		/// </summary>
		public bool HaveHardDependenceOn( T dummy, DummyDependenceChecker<T> dependenceChecker )
		{
			bool result = false;
			for( int i = 0; i < m_dependenceInformation.Count; i++ )
			{
				DependentOperationInfo<T> ii = m_dependenceInformation[ i ];
				if( ii.HardDependence && dependenceChecker( ii.ParentItem, dummy ) )
				{
					result = true;
					break;
				}
			}

			return result;
		}
		
		/// <summary>
		/// A null parent is refused. The same parent may be added many times, and each call appends
		/// a separate entry.
		/// </summary>
		public void AddDependent( T parentDummyItem, int dependentOperationIndex, long dependenceOffset, bool approximateOffset, bool hardDependence )
		{
			if( parentDummyItem == null )
				throw new ArgumentNullException( "parentDummyItem" );
			m_dependenceInformation.Add( new DependentOperationInfo<T>( parentDummyItem, dependentOperationIndex, dependenceOffset, approximateOffset, hardDependence ) );
		}
	}

	/// <summary>
	/// A value type with getters only, so its fields cannot change after construction.
	/// </summary>
	internal struct DependentOperationInfo<T>
	{
		internal DependentOperationInfo( T parentItem, int index, long offset, bool approximateOffset, bool hardDependence )
		{
			m_parentItem = parentItem;
			m_index = index;
			m_offset = offset;
			m_approximateOffset = approximateOffset;
			m_hardDependence = hardDependence;
		}

		internal T ParentItem
		{
			get
			{
				return m_parentItem;
			}
		}

		internal int Index
		{
			get
			{
				return m_index;
			}
		}

		internal long Offset
		{
			get
			{
				return m_offset;
			}
		}

		internal bool ApproximateOffset
		{
			get
			{
				return m_approximateOffset;
			}
		}

		internal bool HardDependence
		{
			get
			{
				return m_hardDependence;
			}
		}

		private T m_parentItem;
		private int m_index;
		private long m_offset;
		private bool m_approximateOffset;
		private bool m_hardDependence;
	}
}
