/*
 * Searches online user profiles as the user types and offers the matches for selection. A change
 * to SearchString is acted on only after 200 ms without further edits. Then UpdateSearchTask
 * cancels any running search, creates a new token source and starts UpdateSearchTaskInternalAsync.
 * Results whose UserId appears in the exclude list are dropped before they replace SearchResults.
 * The finally block clears IsSearching only for the search that is still the latest. Dispose ends
 * the subscription and disposes the current token source.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils.Types.Extensions;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Online;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Extensions;
using TelnoRen.ViewModel.Interfaces;
using TelnoRenDialogsEnum = MelraLin.MotionCatalyst.DomainModel.TelnoRenDialogsEnum;

namespace TelnoRen.ViewModel.Dialogs;

internal sealed class SearchForOnlineUserProfileVM : ViewModelDialogBase, ISearchForOnlineUserProfileVM
{
    #region Init

    private readonly DisposableGroup _cds = new();
    private readonly IList<IObvaNexUserProfileVM> _excludeList;
    private readonly TelnoRenOnlineModel _onlineModel;
    /// <summary>
    /// Throttle waits this long after the last edit, so typing four characters quickly sends one
    /// request rather than four.
    /// </summary>
    private readonly TimeSpan _searchUpdateInterval = 200.ms();
    
    public SearchForOnlineUserProfileVM(TelnoRenOnlineModel onlineModel, IList<IObvaNexUserProfileVM> excludeList)
    {
        _onlineModel = onlineModel;
        // A null exclude list is treated as empty, so no result is dropped.
        _excludeList = excludeList ?? new List<IObvaNexUserProfileVM>();

        var searchStringWhenAnyValue = this.ObservePropertyChanged(v => v.SearchString);
            
        // The subscription is kept in _cds so that Dispose stops any further searches from
        // starting.
        _cds.Add(searchStringWhenAnyValue.Throttle(_searchUpdateInterval).Subscribe(Observer.Create<string>(value =>
        {
            UpdateSearchTask(value);
        })));
    }
    #endregion IInit

    #region IDisposable
    public void Dispose()
    {
        // A second call returns here. The flag is set in finally, so a dispose that throws is not
        // retried.
        if (_isDisposed)
        {
            return;
        }
        try
        {
            _cds.Dispose();
            _searchCancelTokenSource?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
    #endregion

    #region IObvaNexUserSelectionVM

    #region bindable props
    
    public string? SearchString
    {
        get
        {
            return _searchString;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref _searchString, value);
        }
    }

    public ObservableCollection<IObvaNexUserProfileVM>? SearchResults
    {
        get
        {
            return _searchResults;
        }

        private set
        {
            this.RaiseAndSetIfChanged(ref _searchResults, value);
        }
    }

    public IObvaNexUserProfileVM? Selected
    {
        get
        {
            return _selected;
        }

        set
        {
            this.RaiseAndSetIfChanged(ref _selected, value);
        }
    }
    
    public bool IsSearching
    {
        get
        {
            return _isSearching;
        }

        private set
        {
            this.RaiseAndSetIfChanged(ref _isSearching, value);
        }
    }
    #endregion bindable props
    #endregion IObvaNexUserSelectionVM


    #region data

    private bool _isSearching;
    private CancellationTokenSource _searchCancelTokenSource;
    private ObservableCollection<IObvaNexUserProfileVM>? _searchResults;
    private string? _searchString;
    private Task? _searchTask;
    private IObvaNexUserProfileVM? _selected;
    private bool _isDisposed;

    #endregion data

    #region Tasks

    private void UpdateSearchTask(string? value)
    {
        // The previous search is cancelled through the current token source before that source is
        // replaced.
        if (_searchTask != null)
        {
            _searchCancelTokenSource.Cancel();
        }

        IsSearching = true;

        // The source has to be replaced before the task starts, because
        // UpdateSearchTaskInternalAsync reads _searchCancelTokenSource both for its token and to
        // remember which search it is.
        _searchCancelTokenSource = new CancellationTokenSource();

        _searchTask = UpdateSearchTaskInternalAsync(value);
    }

    private async Task UpdateSearchTaskInternalAsync(string? value)
    {
        // The source is captured so the finally block can tell whether a newer search has replaced
        // it in the meantime.
        var searchCancelTokenSource = _searchCancelTokenSource;
        try
        {
            var searchUsersResultDto = await _onlineModel.ObvaNexRepository.SearchUsersAsync(value,100, 0, _searchCancelTokenSource.Token);
            // Set before the results are built; after a cancel or an error it is cleared below
            // unless a newer search has started.
            IsSearching = false;
            var list = searchUsersResultDto.Data.Select(u => new ObvaNexUserProfileVM(u))
                .ToList();
            // Intersect with the UserId comparer yields the results that also appear in the
            // exclude list, and the next line keeps everything else. For example, results for
            // users 1, 2 and 3 with user 2 excluded show users 1 and 3.
            var filteredResults = list.Intersect(_excludeList, new FilterBasedOnUsedId());
            var excludeList = list.Where(a => !filteredResults.Contains(a));

            SearchResults = new ObservableCollection<IObvaNexUserProfileVM>(excludeList);
        }
        catch (OperationCanceledException)
        {
            //Ignore
        }
        catch (Exception ex)
        {
            // Any other error is logged and reported to the user through a dialog message sent on
            // the messenger, instead of being thrown.
            Log.VM.Error(ex, $"Failed");
            // The results of the earlier search no longer match the search string.
            SearchResults = null;
            Messenger.Default.Send(new TelnoRenDialogMessage("Search failed",
                "Searching for online users failed due to an unknown error.", TelnoRenDialogsEnum.ErrorMessage));
        }
        finally
        {
            if (ReferenceEquals(searchCancelTokenSource, _searchCancelTokenSource))
            {
                IsSearching = false;
            }
        }
    }

    #endregion Tasks
}
/// <summary>
/// Treats two profile VMs as equal when their UserId matches, so Intersect compares profiles by
/// user rather than by instance. The hash uses the same key so that it stays consistent with
/// Equals.
/// </summary>
internal sealed class FilterBasedOnUsedId : IEqualityComparer<IObvaNexUserProfileVM>
{
    public bool Equals(IObvaNexUserProfileVM x, IObvaNexUserProfileVM y)
    {
        return x.UserId == y.UserId;
    }

    public int GetHashCode(IObvaNexUserProfileVM obj)
    {
        return obj.UserId.GetHashCode();
    }
}
