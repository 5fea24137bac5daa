using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Utils.Types.Extensions;
using MelraLin.WPF.Dialogs;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using TelnoRen.Model.Online;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Extensions;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Dialogs;

#nullable enable

/// <summary>
/// Display user profile to the user that he can then select an assign to the current slot.
/// 
/// Searching is initiated when the SearchString is changed.
/// If a previous search task is in progress it will be canceled when a new string is submitted.
/// 
/// Search results are updated asynchronously. Therefore a read of the SearchResults property
/// after a property change notification has been received might return stale content.
/// </summary>
internal sealed class SearchForOnlineUserProfileVM : ViewModelDialogBase, ISearchForOnlineUserProfileVM, IDisposable {
    readonly IList<IObvaNexUserProfileVM> _excludeList;
    readonly TelnoRenOnlineModel _onlineModel;
    bool _isSearching;
    CancellationTokenSource? _searchCancelTokenSource;
    ObservableCollection<IObvaNexUserProfileVM>? _searchResults;
    string? _searchString;
    Task? _searchTask;
    IObvaNexUserProfileVM? _selected;
    readonly TimeSpan _searchUpdateInterval = 200.ms();
    readonly DisposableGroup _cds = new();
    bool _isDisposed;

    public SearchForOnlineUserProfileVM(TelnoRenOnlineModel onlineModel, IList<IObvaNexUserProfileVM>? excludeList) {
        _onlineModel = onlineModel;
        // A null exclude list means no result is filtered out.
        _excludeList = excludeList ?? new List<IObvaNexUserProfileVM>();

        // add a throttle operator so that rapid changes of the search string only start one search
        var value = this.ObservePropertyChanged(vm => vm.SearchString, false);
        // A search starts only after the string has been unchanged for 200 ms, so typing "abc"
        // quickly gives one search for "abc" instead of three.
        _cds.Add(value.Throttle(_searchUpdateInterval).Subscribe(UpdateSearchTask));
    }

    public void Dispose() {
        if (_isDisposed) {
            return;
        }

        try {
            // The subscription is disposed first so no further search can start while the token
            // source is disposed.
            _cds.Dispose();
            _searchCancelTokenSource?.Dispose();
        }
        finally {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// The search string used to filter the students.
    /// </summary>
    public string? SearchString {
        get => _searchString;
        set => SetValue(ref _searchString, value);
    }

    /// <summary>
    /// The list of students that matches the current search criteria.
    /// </summary>
    public ObservableCollection<IObvaNexUserProfileVM>? SearchResults {
        get => _searchResults;
        private set => SetValue(ref _searchResults, value);
    }

    /// <summary>
    /// Notes that this <see cref="SearchForOnlineUserProfileVM"/> has a selection.
    /// </summary>
    public IObvaNexUserProfileVM? Selected {
        get => _selected;
        set => SetValue(ref _selected, value);
    }

    public bool IsSearching {
        get => _isSearching;
        private set => SetValue(ref _isSearching, value);
    }

    private void UpdateSearchTask(string value) {
        if (_searchTask is not null) {
            // There is an existing search in progress.
            // Cancel it and start a new search instead.
            _searchCancelTokenSource!.Cancel();
        }

        IsSearching = true;
        _searchCancelTokenSource = new CancellationTokenSource();
        // The new search reads the token from the field before its first await. The source must
        // therefore be replaced before this call, so each search keeps the token that was current
        // when it started.
        _searchTask = UpdateSearchTaskInternalAsync(value);
    }

    private async Task UpdateSearchTaskInternalAsync(string value) {
        try {
            // Fetch users from the server that fits a user query
            var result = await _onlineModel.ObvaNexRepository.SearchUsersAsync(value, 100, 0, _searchCancelTokenSource!.Token);
            // The busy flag clears as soon as the server replies, before the filtering below.
            IsSearching = false;
            var resultsVm = result.Data.Select(u => new ObvaNexUserProfileVM(u)).ToList();

            // Filter our users already assigned to a student.
            // Usually this presents iteself as the same instance but if the Collect
            // Web API changed name the new user profile might not be recognized.
            // Additionally there might be other instances referring to the same
            // user. Therefore also use the FilterBasedOnUsedId comparer to guarantee
            // that no matches are done based on reference equality only.
            var filteredResults = resultsVm.Intersect<IObvaNexUserProfileVM>(_excludeList, new FilterBasedOnUsedId());
            // Intersect yields elements taken from resultsVm, so the default reference check in
            // Contains finds them. For example, with results A, B, C and B's UserId excluded, the
            // list shows A and C.
            var filteredResultsAll = resultsVm.Where(a => !filteredResults.Contains(a));
            SearchResults = new ObservableCollection<IObvaNexUserProfileVM>(filteredResultsAll);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) {
            Log.VM.Error(ex, "Failed");
            IsSearching = false;
            // The results of the earlier search no longer match the search string.
            SearchResults = null;
            MessageDialog.Current.ShowErrorDialog("Search failed", "Searching for online users failed due to an unknown error.");
        }
    }
}

internal sealed class FilterBasedOnUsedId : IEqualityComparer<IObvaNexUserProfileVM> {
    /// <summary>
    /// Both arguments are dereferenced, so neither list may contain null entries.
    /// </summary>
    public bool Equals(IObvaNexUserProfileVM? x, IObvaNexUserProfileVM? y) => x!.UserId == y!.UserId;
    public int GetHashCode(IObvaNexUserProfileVM obj) => obj.UserId.GetHashCode();
}
