/*
 * Reports whether the raw data item at an ItemPosition is marked deleted, overriding the base
 * enumerator's Convert. A position whose item is not of type T is rejected with an
 * ArgumentException.
 */
using System;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
	internal class DeletedItemPositionConverterEnumerator<T>
		: ItemPositionConverterEnumerator<T> where T : RawDataItem
	{
		#region Constructors

		internal DeletedItemPositionConverterEnumerator( IAsyncEnumerator childEnumerator, IContextualItemHelper<T> itemHelper )
			: base( childEnumerator, itemHelper )
		{
		}

		#endregion

		protected override bool Convert( ItemPosition itemPosition )
		{
			T dataItem = itemPosition.Item as T;
			if( dataItem == null )
			{
				throw new ArgumentException( "The specified ItemPosition must be a RawDataItem instance.", "itemPosition" );
			}

			return dataItem.IsDeleted;
		}
	}
}
