/*
 * Tracks the current view and reports "view" events: the time spent in a view when the view
 * changes, and named actions tagged with the current view. Every send goes through
 * CollectSafeAsync. CollectViewChangeAsync does not wait for the duration report and always
 * returns a completed task.
 */
using System.Diagnostics.CodeAnalysis;
using Firebase.Analytics.Dotnet.Sdk;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Interfaces.Analytics.Collect;

namespace TelnoRen.Model.Analytics.Collect;

public sealed class ViewCollectAnalytics : IViewCollectAnalytics
{
    private readonly IFirebaseAnalytics _firebaseAnalytics;

    public ViewCollectAnalytics([NotNull] IFirebaseAnalytics firebaseAnalytics)
    {
        _firebaseAnalytics = firebaseAnalytics;
    }

    /// <summary>
    /// Starts at the enum's default value, so a first change to that same value reports nothing.
    /// </summary>
    private ViewCollectNameEnum _currentView;
    private DateTime _currentDuration = DateTime.UtcNow;

    public Task CollectViewChangeAsync(ViewCollectNameEnum view)
    {
        // Repeated calls for the same view keep its timer running instead of reporting zero-length
        // visits.
        if (_currentView == view)
        {
            return Task.CompletedTask;
        }

        // Reported before the fields change, so the duration belongs to the view being left.
        CollectCurrentDurationAsync().ConfigureAwait(false);

        _currentDuration = DateTime.UtcNow;
        _currentView = view;
        return Task.CompletedTask;
    }

    public Task CollectActionAsync(string action)
    {
        return _firebaseAnalytics.CollectSafeAsync("view", AsyncCall);
        Task AsyncCall([NotNull] Builders.CollectRequestBuilder analytics)
        {
            return analytics
                .AddEvent("view", (details) =>
                {    
                    // The action is tagged with whichever view was last set by
                    // CollectViewChangeAsync.
                    details.WithParam("view_name", _currentView.GetDescription())
                        .WithParam("view_action", action);
                }).CollectAsync();
        }
    }

    public Task CollectCurrentDurationAsync()
    {
        // Measured from the last view change, or from construction if none happened yet; this
        // method does not reset the timer.
        var lastDuration = DateTime.UtcNow.Subtract(_currentDuration);
        return _firebaseAnalytics.CollectSafeAsync("view", AsyncCall);
        Task AsyncCall([NotNull] Builders.CollectRequestBuilder analytics)
        {
            return analytics
                .AddEvent("view", (details) =>
                {    
                    details.WithParam("view_name", _currentView.GetDescription())
                        .WithParam("view_duration", lastDuration.TotalSeconds);
                }).CollectAsync();
        }
    }
}
