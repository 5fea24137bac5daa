/*
 * Keeps a club filter for a search in step with user selection. Seven selection lists, one per
 * club category, are merged into one stream. Selecting a club adds an inclusive club filter to the
 * shared search filters VM, and deselecting it removes that filter. The clubs to pick from come
 * from the injected golf clubs VM. Six checkbox properties select or clear a whole category at
 * once, and turning Active off empties every list. Disposing ends the subscription and also
 * disposes the search filters VM.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DynamicData;
using DynamicData.Binding;
using MelraLin.DomainModel;
using MelraLin.DomainModel.Core;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Library.Filters
{
	public sealed class ClubFilterVM : ReactiveObject, IClubFilterVM
	{
		/// <summary>
		/// Holds the merged selection subscription made in the constructor, so Dispose can end it.
		/// </summary>
		private readonly DisposableGroup _cd = new DisposableGroup(Array.Empty<IDisposable>());

		/// <summary>
		/// Each selected list is only ever filled from the matching category list of the golf clubs
		/// VM, either by SelectClubCategory or by the view binding to the public property.
		/// </summary>
		private readonly ObservableCollection<IGolfClubVM> _selectedDrivers = new ObservableCollection<IGolfClubVM>();
		private readonly ObservableCollection<IGolfClubVM> _selectedWoods = new ObservableCollection<IGolfClubVM>();
		private readonly ObservableCollection<IGolfClubVM> _selectedHybrids = new ObservableCollection<IGolfClubVM>();
		private readonly ObservableCollection<IGolfClubVM> _selectedWedges = new ObservableCollection<IGolfClubVM>();

		private readonly ObservableCollection<IGolfClubVM> _selectedIrons = new ObservableCollection<IGolfClubVM>();
		private readonly ObservableCollection<IGolfClubVM> _selectedPutters = new ObservableCollection<IGolfClubVM>();
		private readonly ObservableCollection<IGolfClubVM> _selectedOthers = new ObservableCollection<IGolfClubVM>();
		

		private readonly ISearchFiltersVM _searchFiltersVM;

		private bool _active;
		private bool _isDriversChecked;
		private bool _isHybridsChecked;
		private bool _isWoodsChecked;
		private bool _isPuttersChecked;
		private bool _isIronsChecked;
		private bool _isWedgesChecked;
		private bool _isDisposed;
		private readonly IGolfClubsVM _golfClubsVM;

		public ClubFilterVM(ISearchFiltersVM searchFiltersVM, IGolfClubsVM golfClubsVM)
		{
			// Both dependencies are required; passing null fails at construction, before any
			// subscription exists.
			_searchFiltersVM = searchFiltersVM ?? throw new ArgumentNullException(nameof(searchFiltersVM));
			_golfClubsVM = golfClubsVM ?? throw new ArgumentNullException(nameof(golfClubsVM));

			// Or merges the seven lists into one set, so a club appears while it is in at least
			// one list. Transform builds one filter per club id and keeps the object it produced.
			// A removal therefore passes RemoveSearchFilter the same instance that AddSearchFilter
			// received.
			_cd.Add(_selectedDrivers
				.ToObservableChangeSet()
				.Or(_selectedWoods.ToObservableChangeSet())
				.Or(_selectedHybrids.ToObservableChangeSet())
				.Or(_selectedIrons.ToObservableChangeSet())
				.Or(_selectedWedges.ToObservableChangeSet())
				.Or(_selectedPutters.ToObservableChangeSet())
				.Or(_selectedOthers.ToObservableChangeSet())
				.Transform(v => new SearchFilterInclusiveClub(v.Club.Id))
				.OnItemAdded(_searchFiltersVM.AddSearchFilter)
				.OnItemRemoved(_searchFiltersVM.RemoveSearchFilter)
				.Subscribe());
		}
		
		public ReadOnlyCollection<IGolfClubVM> Drivers => _golfClubsVM.Drivers;
		public ReadOnlyCollection<IGolfClubVM> Woods => _golfClubsVM.Woods;
		public ReadOnlyCollection<IGolfClubVM> Hybrids => _golfClubsVM.Hybrids;
		public ReadOnlyCollection<IGolfClubVM> Wedges => _golfClubsVM.Wedges;

		public ReadOnlyCollection<IGolfClubVM> Irons => _golfClubsVM.Irons;
		public ReadOnlyCollection<IGolfClubVM> Putters => _golfClubsVM.Putters;
		public ReadOnlyCollection<IGolfClubVM> Others => _golfClubsVM.Others;

		public ObservableCollection<IGolfClubVM> SelectedDrivers => _selectedDrivers;
		public ObservableCollection<IGolfClubVM> SelectedWoods => _selectedWoods;
		public ObservableCollection<IGolfClubVM> SelectedIrons => _selectedIrons;
		public ObservableCollection<IGolfClubVM> SelectedOthers => _selectedOthers;
		public ObservableCollection<IGolfClubVM> SelectedPutters => _selectedPutters;
		public ObservableCollection<IGolfClubVM> SelectedHybrids => _selectedHybrids;
		public ObservableCollection<IGolfClubVM> SelectedWedges => _selectedWedges;

		

		/// <summary>
		/// Only a change to false has a side effect; setting false clears all selections even when
		/// Active was already false.
		/// </summary>
		public bool Active
		{
			get => _active;
			set
			{
				this.RaiseAndSetIfChanged(ref _active, value);
				if (!_active) ResetSelection();
			}
		}

		private void ResetSelection()
		{
			// The lists are cleared first, so the checkbox setters below find them empty and their
			// clears add no further change.
			_selectedDrivers.Clear();
			_selectedWoods.Clear();
			_selectedIrons.Clear();
			_selectedOthers.Clear();
			_selectedPutters.Clear();
			_selectedHybrids.Clear();
			_selectedWedges.Clear();

			IsDriversChecked = false;
			IsWoodsChecked = false;
			IsIronsChecked = false;
			IsPuttersChecked = false;
			IsHybridsChecked = false;
			IsWedgesChecked = false;
		}

        /// <summary>
        /// The early return skips the select or clear work when the value is unchanged, so setting
        /// the current value again does nothing.
        /// </summary>
        public bool IsDriversChecked
		{
			get => _isDriversChecked;
			set
			{
				if (_isDriversChecked == value) return;
				this.RaiseAndSetIfChanged(ref _isDriversChecked, value);
				if (_isDriversChecked) SelectClubCategory(ClubTypeEnum.Driver);
				else UnSelectClubCategory(ClubTypeEnum.Driver);
			}
		}

		public bool IsHybridsChecked
		{
			get => _isHybridsChecked;
			set
			{
				if (_isHybridsChecked == value) return;
				this.RaiseAndSetIfChanged(ref _isHybridsChecked, value);
				if (_isHybridsChecked) SelectClubCategory(ClubTypeEnum.Hybrid);
				else UnSelectClubCategory(ClubTypeEnum.Hybrid);
			}
		}

		public bool IsWoodsChecked
		{
			get => _isWoodsChecked;
			set
			{
				if (_isWoodsChecked == value) return;
				this.RaiseAndSetIfChanged(ref _isWoodsChecked, value);
				if (_isWoodsChecked) SelectClubCategory(ClubTypeEnum.Wood);
				else UnSelectClubCategory(ClubTypeEnum.Wood);
			}
		}

		public bool IsPuttersChecked
		{
			get => _isPuttersChecked;
			set
			{
				if (_isPuttersChecked == value) return;
				this.RaiseAndSetIfChanged(ref _isPuttersChecked, value);
				if (_isPuttersChecked) SelectClubCategory(ClubTypeEnum.Putter);
				else UnSelectClubCategory(ClubTypeEnum.Putter);
			}
		}

		public bool IsWedgesChecked
		{
			get => _isWedgesChecked;
			set
			{
				if (_isWedgesChecked == value) return;
				this.RaiseAndSetIfChanged(ref _isWedgesChecked, value);
				if (_isWedgesChecked) SelectClubCategory(ClubTypeEnum.Wedge);
				else UnSelectClubCategory(ClubTypeEnum.Wedge);
			}
		}

		public bool IsIronsChecked
		{
			get => _isIronsChecked;
			set
			{
				if (_isIronsChecked == value) return;
				this.RaiseAndSetIfChanged(ref _isIronsChecked, value);
				if (_isIronsChecked)
					SelectClubCategory(ClubTypeEnum.Iron);
				else UnSelectClubCategory(ClubTypeEnum.Iron);
			}
		}

		/// <summary>
		/// Clearing a list makes the subscription drop the filters of every club it held.
		/// </summary>
		private void UnSelectClubCategory(ClubTypeEnum clubType)
		{
			switch (clubType)
			{
				case ClubTypeEnum.Driver:
					_selectedDrivers.Clear();
					break;
				case ClubTypeEnum.Wood:
					_selectedWoods.Clear();
					break;
				case ClubTypeEnum.Hybrid:
					_selectedHybrids.Clear();
					break;
				case ClubTypeEnum.Iron:
					_selectedIrons.Clear();
					break;
				case ClubTypeEnum.Wedge:
					_selectedWedges.Clear();
					break;
				case ClubTypeEnum.Putter:
					_selectedPutters.Clear();
					break;
				default:
					// Categories other than the six with checkboxes are rejected. The Others list
					// is emptied only by ResetSelection.
					throw new ArgumentOutOfRangeException(nameof(clubType));
			}
		}

		/// <summary>
		/// Only clubs not yet selected are added, so a category is never listed twice. For example,
		/// if Drivers holds A and B and A is already selected, checking drivers adds only B and
		/// creates one new filter.
		/// </summary>
		private void SelectClubCategory(ClubTypeEnum clubType)
		{
			switch (clubType)
			{
				case ClubTypeEnum.Driver:
					// The Where runs lazily over the golf clubs VM's list, not over the list being
					// added to.
					foreach (var clubVM in Drivers.Where(clubVM => !SelectedDrivers.Contains(clubVM)))
						_selectedDrivers.Add(clubVM);
					break;

				case ClubTypeEnum.Wood:
					foreach (var clubVM in Woods.Where(clubVM => !SelectedWoods.Contains(clubVM)))
						_selectedWoods.Add(clubVM);
					break;

				case ClubTypeEnum.Hybrid:
					foreach (var clubVM in Hybrids.Where(clubVM => !SelectedHybrids.Contains(clubVM)))
						_selectedHybrids.Add(clubVM);
					break;

				case ClubTypeEnum.Iron:
					foreach (var clubVM in Irons.Where(clubVM => !SelectedIrons.Contains(clubVM)))
						_selectedIrons.Add(clubVM);
					break;

				case ClubTypeEnum.Wedge:
					foreach (var clubVM in Wedges.Where(clubVM => !SelectedWedges.Contains(clubVM)))
						_selectedWedges.Add(clubVM);
					break;

				case ClubTypeEnum.Putter:
					foreach (var clubVM in Putters.Where(clubVM => !SelectedPutters.Contains(clubVM)))
						_selectedPutters.Add(clubVM);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(clubType));
			}
		}

		/// <summary>
		/// A second call returns at once. The flag is set in finally, so a failed disposal is not
		/// retried either.
		/// </summary>
		public void Dispose()
		{
			if (_isDisposed) return;

			try
			{
				_cd.Dispose();
				_searchFiltersVM.Dispose();
			}
			finally
			{
				_isDisposed = true;
			}
		}
	}
}
