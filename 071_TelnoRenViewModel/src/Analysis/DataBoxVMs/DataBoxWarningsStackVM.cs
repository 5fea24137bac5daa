/*
 * Mirrors a warnings stack into a read-only collection, bound on the UI dispatcher. It also
 * exposes whether the warnings can be dismissed. ShowWarnings is true only while at least one
 * warning exists and the user has not dismissed them. The dismiss subject only ever receives true,
 * so once dismissed the warnings stay hidden for this instance's lifetime, even if new ones
 * arrive.
 */
using DynamicData;
using DynamicData.Binding;
using MelraLin.Utils.Rx;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs
{
	sealed class DataBoxWarningsStackVM : ReactiveObject, IDataBoxWarningsStackVM
	{
		private readonly ObservableAsPropertyHelper<bool> _canDismissProp;
		private readonly ObservableAsPropertyHelper<bool> _showWarningsProp;
		private readonly IDisposable _sub;
		private readonly BehaviorSubject<bool> _warningsDismissed = new(false);
		private readonly ReadOnlyObservableCollection<string> _warnings;
		private bool _isDisposed;

		public DataBoxWarningsStackVM(
			IAnalysisEntryWarningsStack warningsStack,
			ISchedulers schedulers)
		{
			ArgumentNullException.ThrowIfNull(warningsStack);
			ArgumentNullException.ThrowIfNull(schedulers);

			_sub = warningsStack.Warnings
				.Connect()
				.ObserveOn(schedulers.UiDispatcher)
				.Bind(out _warnings)
				.Subscribe();

			_canDismissProp = warningsStack.CanDismiss
				.ToProperty(this, vm => vm.CanDismiss);

			DismissCommand = ReactiveCommand.Create(() => _warningsDismissed.OnNext(true));

			// The count is combined with the dismissed flag. Because the subject starts at false,
			// ShowWarnings tracks whether the list is empty until the first dismissal.
			_showWarningsProp = warningsStack.Warnings.CountChanged.Select(v => v > 0)
				.CombineLatest(_warningsDismissed, (a, b) => !b && a)
				.ToProperty(this, vm => vm.ShowWarnings);
		}

		/// <summary>
		/// Creates only an empty collection. The helpers, command and subscription stay unset,
		/// which is why Dispose uses null-conditional calls.
		/// </summary>
		public DataBoxWarningsStackVM()
		{
			_warnings = new ReadOnlyObservableCollection<string>(new ObservableCollection<string>());
		}

		public bool CanDismiss => _canDismissProp.Value;

		public ICommand DismissCommand { get; }

		public bool ShowWarnings => _showWarningsProp.Value;

		public ReadOnlyObservableCollection<string> Warnings => _warnings;

		public void Dispose()
		{
			if (_isDisposed) return;

			try
			{
				_showWarningsProp?.Dispose();
				_warningsDismissed?.Dispose();
				_canDismissProp?.Dispose();
				_sub?.Dispose();
			}
			finally
			{
				_isDisposed = true;
			}
		}
	}
}
