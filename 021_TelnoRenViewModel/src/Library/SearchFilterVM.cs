/*
 * Holds the filter types from the SearchFilterType enum and an observable collection of filters
 * the user has selected. Every change to SelectedFilters writes each selected item to the console.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using TelnoRen.Common;
using TelnoRen.Model.Persistence.DB;

namespace TelnoRen.ViewModel.Library
{
	public class SearchFilterVM
	{
		private readonly LibraryVM _library;

		public SearchFilterVM(LibraryVM library)
		{
			_library = library;

			SelectedFilters = new ObservableCollection<object>();
			// The handler is attached only to the collection created here, so a collection
			// assigned later through the public setter would not trigger it.
			SelectedFilters.CollectionChanged += SelectedFiltersCollectionChanged;

			SearchFilters = EnumToList.ConvertEnumToList<SearchFilterType>();
		}

		public ObservableCollection<object> SelectedFilters { get; set; }

		public List<SearchFilterType> SearchFilters { get; set; }

		private void SelectedFiltersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// When the last item is removed the count is zero and nothing is written.
			if(SelectedFilters.Count > 0)
			{
				foreach(var item in SelectedFilters)
				{
					Console.WriteLine(item);
				}
			}
		}
	}
}
