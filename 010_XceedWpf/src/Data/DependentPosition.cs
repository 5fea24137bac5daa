/*
 * Describes a position by an item plus a resolver delegate that maps that item to a
 * SourcePosition, instead of storing the location itself. The constructor refuses a null item, a
 * default item and a null resolver, and both values are fixed once set.
 */
using System;


namespace Xceed.Wpf.Data
{
	internal class DependentPosition<T> : SourcePosition
	{
		#region Constructors

		public DependentPosition( T dependentItem, Func<T, SourcePosition> positionResolver )
		{
			if( dependentItem == null )
			{
				throw new ArgumentNullException( "dependentItem" );
			}

			// When T is a value type the null check cannot fire, so this check is the one that
			// refuses, for example, 0 when T is int.
			if( dependentItem.Equals( default( T ) ) )
			{
				throw new ArgumentException( "The specified dependentItem cannot be the default value.", "dependentItem" );
			}

			if( positionResolver == null )
				throw new ArgumentNullException( "positionResolver" );

			this.DependentItem = dependentItem;
			this.PositionResolver = positionResolver;
		}

		#endregion

		#region DependentItem Property

		public T DependentItem
		{
			get;
			private set;
		}

		#endregion

		#region PositionResolver Property

		public Func<T, SourcePosition> PositionResolver
		{
			get;
			private set;
		}

		#endregion
	}
}
