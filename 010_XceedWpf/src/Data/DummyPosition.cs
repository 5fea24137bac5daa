/*
 * Describes a position relative to either an item of type T or another SourcePosition, plus an
 * offset and a flag that marks the offset as approximate. BasedOnItem tells which base is set, and
 * reading the other base throws. RealPosition stays null until it is assigned.
 */
using System;

namespace Xceed.Wpf.Data
{
	[System.Diagnostics.DebuggerDisplay( "DummyPosition<T>( UseBaseItem={m_useBaseItem}, BaseItem={m_baseItem}, BasePosition={m_baseSourcePosition}, Offset={m_baseOffset}, RealPosition={m_realPosition} )" )]
	internal class DummyPosition<T> : SourcePosition
	{
		internal DummyPosition( SourcePosition position, long positionOffset, bool approximateOffset )
		{
			if( position == null )
				throw new ArgumentNullException( "position" );

			// A base that is an ItemPosition must wrap a T, so that it agrees with dummies built
			// from items.
			if( position is ItemPosition && !( ( ( ItemPosition )position ).Item is T ) )
				throw new InvalidOperationException( "The ItemPosition must contain a valid item of the generic type." );

			m_useBaseItem = false;
			m_baseSourcePosition = position;
			m_baseOffset = positionOffset;
			m_approximateOffset = approximateOffset;
		}

		/// <summary>
		/// An item base with a zero, exact offset.
		/// </summary>
		internal DummyPosition( T baseItem )
			: this( baseItem, 0, false )
		{
		}

		/// <summary>
		/// The item is not null-checked here, unlike the position in the other constructor.
		/// </summary>
		internal DummyPosition( T baseItem, long positionOffset, bool approximateOffset )
		{
			m_useBaseItem = true;
			m_baseItem = baseItem;
			m_baseOffset = positionOffset;
			m_approximateOffset = approximateOffset;
		}

		public bool BasedOnItem
		{
			get
			{
				return m_useBaseItem;
			}
		}

		public T BaseItem
		{
			get
			{
				if( !BasedOnItem )
					throw new InvalidOperationException( "The position is not based on an item." );

				return m_baseItem;
			}
		}

		public SourcePosition BaseSourcePosition
		{
			get
			{
				if( BasedOnItem )
					throw new InvalidOperationException( "The position is not based on a source position." );

				return m_baseSourcePosition;
			}
		}

		public long BaseOffset
		{
			get
			{
				return m_baseOffset;
			}
		}

		public bool BaseApproximateOffset
		{
			get
			{
				return m_approximateOffset;
			}
		}

		/// <summary>
		/// Null until assigned. The setter refuses null, so once a value is set it cannot be
		/// cleared.
		/// </summary>
		internal SourcePosition RealPosition
		{
			get
			{
				return m_realPosition;
			}
			set
			{
				if( value == null )
					throw new ArgumentNullException( "RealPosition" );

				m_realPosition = value;
			}
		}

		private bool m_useBaseItem;
		private T m_baseItem;
		private SourcePosition m_baseSourcePosition;
		private long m_baseOffset;
		private bool m_approximateOffset;

		private SourcePosition m_realPosition;
	}
}
