/*
 * Holds one node of a selectable filter tree: a header, a selection flag and a list of children,
 * with read-only properties that derive from Children whether the node has children and whether
 * any of them is selected.
 */
using System.Collections.ObjectModel;
using System.Linq;
using TelnoRen.Model.State;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Library
{
	public class SearchFilterItemVM : ViewModelBase
	{
		private readonly StateModel _stateModel;
		private bool _hasChildren;
		private string _header;
		private bool _isSelected;
		private bool _hasSelectedChildren;

		public SearchFilterItemVM(StateModel stateModel)
		{
			_stateModel = stateModel;
			Children = new System.Collections.ObjectModel.ObservableCollection<object>();
		}

		public string Header
		{
			get { return _header; }

			set
			{
                if (_header == value) return;
                SetValue(ref _header, value);
		    }
		}

		public ObservableCollection<object> Children { get; set; }

		public bool HasChildren
		{
			get { return Children != null && Children.Count > 0; }
		}

		public bool IsSelected
		{
			get { return _isSelected; }

			set
			{
				if (_isSelected == value) return;
                SetValue(ref _isSelected, value);
			}
		}

		public bool HasSelectedChildren
		{
			// Casts each child to SearchFilterItemVM, so any other object in Children makes this
			// getter throw InvalidCastException; a null or empty list gives false because
			// HasChildren short-circuits first.
			get { return HasChildren && Children.Any(o => ((SearchFilterItemVM)o).IsSelected); }
		}
	}
}
