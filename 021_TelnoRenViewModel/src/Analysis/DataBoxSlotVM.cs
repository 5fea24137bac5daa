/*
 * A view model for one databox slot, picked by viewport (A or B) and index. It turns each entry
 * loaded from DataboxBusinessLogic into a databox view model, using one shared lifetime scope
 * whose layout and primary camera angle follow the view mode and the window order. It also keeps a
 * list of selectable entries, sorted by short name, and marks the one matching the loaded entry's
 * type. Choices the user makes (entry, sub view, cards layout, preferred metrics, series filter)
 * go back through SaveDataBoxLayout. Pipeline handlers and Dispose share a lock on this instance.
 */
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using Autofac;
using Autofac.Core;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.Model.Gui;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Gui;
using TelnoRen.ViewModel.Analysis.DataBoxVMs;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Gui;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace TelnoRen.ViewModel.Analysis
{
	public sealed class DataBoxSlotVM : ReactiveObject, IDataBoxSlotVM
	{
		/// <summary>
		/// Holds the lifetime scope and every subscription made here, so that Dispose can release
		/// them in one step.
		/// </summary>
		private readonly DisposableGroup _cds = new();
		private readonly DataboxBusinessLogic _businessLogic;
		private readonly ISchedulers _schedulers;
		private readonly ObservableAsPropertyHelper<IDataBoxVM?> _dataBoxProp;
		private readonly int _index;
		private readonly ViewPort _viewPort;
		private bool _isDisposed;
		private IDataBoxEntryVM? _selectedEntry;

		private static readonly ValueComparer<IDataBoxEntryVM> EntryNameComparer = new
		(
			v => v.ShortName
		);

		public DataBoxSlotVM
			(
				ISchedulers schedulers,
				ViewPort viewPort,
				int index,
				DataboxBusinessLogic businessLogic,
				IVideoViewWindowOrderVM videoViewWindowOrderVM,
				ViewModelLifeTimeScope viewModelLifeTimeScope,
				IAnalysisViewModeModel analysisViewModeModel
			)
		{
			_viewPort = viewPort;
			_index = index;
			_businessLogic = businessLogic ?? throw new ArgumentNullException(nameof(businessLogic));
			_schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));

			var itemLoader = businessLogic.GetDataBoxEntry(viewPort, index);

			IObservable<IReadOnlyCollection<IDataBoxEntryVM>> availableEntries;
			IObservable<CameraAngleEnum> primaryCameraAngle;
			IObservable<DataBoxLayout> dataBoxLayout;
			IObservableList<Ref<IAnalysisEntry>> allEntries;
			// Only viewports A and B have entry lists; any other value throws while the object is
			// being built.
			switch (viewPort)
			{
				case ViewPort.A:
					allEntries = businessLogic.DataboxesAllEntriesA;
					break;
				case ViewPort.B:
					allEntries = businessLogic.DataboxesAllEntriesB;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(viewPort));
			}

			// Each analysis entry is wrapped in a new DataBoxEntryVM, and entries whose wrapping
			// gives no value are dropped. DisposeMany releases an entry VM when it leaves the
			// list. Publish().RefCount() shares one pipeline, so entry VMs are built once no
			// matter how many subscribers there are.
			availableEntries = allEntries.Connect()
				.TransformTryShare
				(
					v => Optional<IDataBoxEntryVM>.Create(new DataBoxEntryVM(v))
				)
				.Filter(v => v.HasValue)
				.Transform(v => v.Value)
				.Sort(EntryNameComparer)
				.DisposeMany()
				.ToCollection()
				.Publish()
				.RefCount();

			// The angle comes from the first reordered window. A null or empty list, or a null
			// first window, gives CameraAngleEnum.Unknown.
			primaryCameraAngle = videoViewWindowOrderVM
				.WhenAnyValue(vm => vm.CurrentReorderedWindowVMs)
				.Select(l => l?.Count > 0 ? l[0] : null)
				.Select(v => v?.VideoSource.CameraAngle ?? CameraAngleEnum.Unknown);

			dataBoxLayout = analysisViewModeModel.AnalysisViewMode
				.Select(GetDataBoxLayout);

			// One scope is made per slot and reused for every databox VM created below, and it is
			// disposed along with _cds.
			var lifeTime = DataBoxVMFactory.CreateDataboxesLifetimeScope(viewModelLifeTimeScope, dataBoxLayout, primaryCameraAngle);
			_cds.Add(lifeTime);

			// If building a VM throws, the stream ends with a single DataBoxErrorVM, so later
			// entries from itemLoader no longer change DataBox.
			_dataBoxProp = itemLoader
				.Select
				(
					analysisEntryAndPreferences => CreateDataBoxVM
					(
						analysisEntryAndPreferences,
						lifeTime
					)
				)
				.Synchronize(this)
				.DisposePrevious(true)
				.Catch
				(
					(Func<Exception, IObservable<IDataBoxVM?>>) (e =>
					{
						Log.VM.Error(e, "Failed to create databox VM");
						return Observable.Return(new DataBoxErrorVM(e));
					})
				)
				.ToProperty(this, vm => vm.DataBox);

			// An empty slot (default Ref) is filtered out, so the entry list and selection keep
			// their last state. CombineLatest waits until both the type and the entry list have
			// produced a value.
			itemLoader
				.Where
				(
					v => v != default(Ref<AnalysisEntryAndPreferences>)
				)
				.SelectRef(v => v.AnalysisEntry.Value.Type)
				.CombineLatest
				(
					availableEntries,
					resultSelector: (dataBoxType, dataBoxEntries) => (dataBoxType, dataBoxEntries)
				)
				.ObserveOn(schedulers.UiDispatcher)
				.SubscribeOn(schedulers.UiDispatcher)
				.Synchronize(this)
				.SubCatchLog
				(
					v =>
					{
						var entry = v.dataBoxEntries.FirstOrDefault(x => x.Type == v.dataBoxType);
						// The backing field is written directly so the setter's save is never
						// triggered. The selection is reported as null before the list is
						// replaced, and the matching entry is set only after, so observers never
						// pair the new list with a stale selection. If no entry has the type, the
						// selection stays null.
						_selectedEntry = null;
						this.RaisePropertyChanged(nameof(SelectedEntry));

						AvailableEntries = v.dataBoxEntries;
						this.RaisePropertyChanged(nameof(AvailableEntries));

						_selectedEntry = entry;
						this.RaisePropertyChanged(nameof(SelectedEntry));
					}
				)
				.AddTo(_cds);

			// Notify the business logic that something has changed.
			_cds.Add
			(
				this
					.WhenAnyValue(vm => vm.DataBox)
					.Select(v => MakeDataBoxObservable(v, index, viewPort, _businessLogic))
					.Switch()
					.Subscribe()
			);
		}

		/// <summary>
		/// Falls back to DataBoxEmptyVM both for an empty slot and when the factory returns null,
		/// so in practice the result is not null.
		/// </summary>
		private IDataBoxVM? CreateDataBoxVM 
		(
			Ref<AnalysisEntryAndPreferences> analysisEntryAndPreferences,
			ILifetimeScope lifeTimeScope
		)
		{
			static IDataBoxSubViewVM? GetSubView(IDataBoxVM dataBoxVM, string? subViewName)
			{
				// Sub view fallback order is the saved name, then the one flagged
				// IsDefaultSelection, then the first one, then null when there are none.
				return dataBoxVM.SubViews.FirstOrDefault(x => x.Name == subViewName)
					?? dataBoxVM.SubViews.FirstOrDefault(x => x.IsDefaultSelection)
					?? dataBoxVM.SubViews.FirstOrDefault();
			}

			if (analysisEntryAndPreferences == default(Ref<AnalysisEntryAndPreferences>))
			{
				return new DataBoxEmptyVM(Observable.Return(DataBoxLayout.OneByOne), _schedulers);
			}

			var dataBoxVM = DataBoxVMFactory.CreateDataBox
			(
				lifeTimeScope,
				analysisEntryAndPreferences
			);
			if (dataBoxVM is null)
			{
				Log.VM.Warn($"Failed to create a databox vm for the analysis entry: {analysisEntryAndPreferences.Value.AnalysisEntry.GetType().Name}");
			}

			if (dataBoxVM is not null)
			{
				dataBoxVM.SelectedSubView = GetSubView(dataBoxVM, analysisEntryAndPreferences.Value.SubView);
			}

			return dataBoxVM ?? new DataBoxEmptyVM(Observable.Return(DataBoxLayout.OneByOne), _schedulers);
		}

		/// <summary>
		/// Stays null until the entry pipeline first emits; it is only assigned there.
		/// </summary>
		public IReadOnlyCollection<IDataBoxEntryVM> AvailableEntries { get; private set; } = null!;

		public IDataBoxVM? DataBox => _dataBoxProp.Value;

		/// <summary>
		/// The setter does not store the value. It only saves the new type, along with the current
		/// sub view name. The visible selection changes once itemLoader emits the reloaded entry,
		/// and null or the same reference is ignored.
		/// </summary>
		public IDataBoxEntryVM? SelectedEntry
		{
			get => _selectedEntry;
			set
			{
				if (value != null && !ReferenceEquals(value, _selectedEntry))
				{
					_businessLogic.SaveDataBoxLayout
					(
						_index,
						_viewPort,
						value.Type,
						DataBox?.SelectedSubView?.Name
					);
				}
			}
		}

		/// <summary>
		/// Safe to call more than once. The flag is set in finally, so a throwing dispose is not
		/// retried. The lock is the same one Synchronize(this) uses, so disposal cannot interleave
		/// with a running handler.
		/// </summary>
		public void Dispose()
		{
			if (_isDisposed)
			{
				return;
			}

			try
			{
				lock (this)
				{
					_cds.Dispose();
					_dataBoxProp.Dispose();
				}
			}
			finally
			{
				_isDisposed = true;
			}
		}

		/// <summary>
		/// Null yields an empty stream, which makes Switch drop the previous databox's
		/// subscriptions. The group returned from Create is disposed when Switch moves on to the
		/// next databox.
		/// </summary>
		private static IObservable<Unit> MakeDataBoxObservable
		(
			IDataBoxVM? dataBoxToSubscribe,
			int index,
			ViewPort viewPort,
			DataboxBusinessLogic businessLogic
		)
		{
			if (dataBoxToSubscribe is null)
			{
				return Observable.Empty<Unit>();
			}

			return Observable.Create<Unit>
			(
				o =>
				{
					var cds = new DisposableGroup();
					var dataBoxKeyMetrics = dataBoxToSubscribe as IDataBoxKeyMetricsVM;
					var dataBoxMultipleGraphs = dataBoxToSubscribe as IDataBoxMultipleForcesVM;

					if (dataBoxMultipleGraphs is not null)
					{
						// A series filter toggle saves only the type, sub view and filter, passing
						// null for the cards layout and the metrics.
						dataBoxMultipleGraphs.ToggleSeriesFilterEvent += (_, _) =>
						{
							businessLogic.SaveDataBoxLayout
							(
								index,
								viewPort,
								dataBoxToSubscribe.Type,
								dataBoxToSubscribe.SelectedSubView?.Name,
								null,
								null,
								dataBoxMultipleGraphs.SeriesFilter.ToList()
							);
						};
					}

					// Wired only if a sub view exists when subscribing. Skip(1) drops the current
					// value that WhenAnyValue emits at once, so only later changes save.
					if (dataBoxToSubscribe.SelectedSubView is not null)
					{
						dataBoxToSubscribe
							.WhenAnyValue(x => x.SelectedSubView)
							.Skip(1)
							.WhereNotNull()
							.SubCatchLog
							(
								_ =>
								{
									businessLogic.SaveDataBoxLayout
									(
										index,
										viewPort,
										dataBoxToSubscribe.Type,
										dataBoxToSubscribe.SelectedSubView?.Name,
										dataBoxToSubscribe.SelectedCardsLayout?.CardsLayout,
										dataBoxKeyMetrics?.PreferredMetrics.ToList(),
										dataBoxMultipleGraphs?.SeriesFilter.ToList()
									);
								}
							)
							.AddTo(cds);
					}

					// Skip(1) comes after the null and duplicate filters, so the first non-null
					// layout is treated as the starting state and is not saved. This save omits
					// the series filter.
					dataBoxToSubscribe
						.WhenAnyValue(vm => vm.SelectedCardsLayout)
						.WhereNotNull()
						.DistinctUntilChanged()
						.Skip(1)
						.SubCatchLog
						(
							_ =>
							{
								businessLogic.SaveDataBoxLayout
								(
									index,
									viewPort,
									dataBoxToSubscribe.Type,
									dataBoxToSubscribe.SelectedSubView?.Name,
									dataBoxToSubscribe.SelectedCardsLayout?.CardsLayout,
									dataBoxKeyMetrics?.PreferredMetrics.ToList()
								);
							}
						)
						.AddTo(cds);

					// The null-conditional skips the whole chain for databoxes without key
					// metrics. Skip(1) drops the collection's initial snapshot.
					dataBoxKeyMetrics?.PreferredMetrics?
						.ToObservableChangeSet(vm => vm)
						.DistinctUntilChanged()
						.ToCollection()
						.Skip(1)
						.SubCatchLog
						(
							preferredMetrics =>
							{
								businessLogic.SaveDataBoxLayout
								(
									index,
									viewPort,
									dataBoxToSubscribe.Type,
									dataBoxToSubscribe.SelectedSubView?.Name,
									dataBoxToSubscribe.SelectedCardsLayout?.CardsLayout,
									preferredMetrics.ToList()
								);
							}
						)
						.AddTo(cds);

					// Emits one Unit and never completes, so these subscriptions live until Switch
					// replaces them or the slot is disposed.
					o.OnNext(Unit.Default);
					return cds;
				}
			);
		}

		/// <summary>
		/// Only SingleWithDataBoxes depends on the slot. For example, index 0 gets OneByTwo and
		/// index 1 gets OneByOne. Unknown modes throw.
		/// </summary>
		private DataBoxLayout GetDataBoxLayout(ViewMode viewMode)
		{
			return viewMode switch
			{
				ViewMode.Single => DataBoxLayout.OneByOne,
				ViewMode.Dual => DataBoxLayout.OneByOne,
				ViewMode.Triple => DataBoxLayout.OneByOne,
				ViewMode.Quad => DataBoxLayout.OneByOne,
				ViewMode.SingleWithDataBoxes => _index == 0 ? DataBoxLayout.OneByTwo : DataBoxLayout.OneByOne,
				ViewMode.DataBoxes => DataBoxLayout.TwoByTwo,
				_ => throw new ArgumentOutOfRangeException()
			};
		}
	}
}
