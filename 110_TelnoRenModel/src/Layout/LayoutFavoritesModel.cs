/*
 * Exposes the saved layouts kept in the GUI layout settings, passing add, remove, selection and
 * save calls through to the settings model, and reports layout actions as feature-usage analytics.
 * Layouts to apply flow out through one subject. Setting a non-empty selected id that matches a
 * saved layout pushes that layout. Each take-opened event from the work model re-pushes the
 * currently selected layout. Dispose ends the take-opened subscription and the subject together.
 */
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Analytics.Collect;
using TelnoRen.Model.Interfaces.Layout;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Gui;
using TelnoRen.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace TelnoRen.Model.Layout
{
  public sealed class LayoutFavoritesModel : ILayoutFavoritesModel, IDisposable
  {
    private bool _isDisposed;
    private readonly ISettingsModel _settingsModel;
    private readonly ICollectAnalyticsFactory _analyticsFactory;
    private readonly Subject<SavedLayout> _layoutToApplySubject = new();
    private readonly DisposableGroup _cds = new();

    public LayoutFavoritesModel(ISettingsModel settingsModel, ICollectAnalyticsFactory analyticsFactory, IWorkModel workModel)
    {
      _settingsModel = settingsModel;
      _analyticsFactory = analyticsFactory;

      // The event arguments are ignored because only the current selection matters. The
      // subscription is held in the disposable group, so it stays attached to the work model until
      // Dispose.
      Observable.FromEvent<TakeOpenedEventArgs>(
        handler => workModel.TakeOpened += handler,
        handler => workModel.TakeOpened -= handler
      )
          .Subscribe(_ =>
          {
             NotifyAnalysisViewModeChanged();
          })
          .AddTo(_cds);
    }

    public bool AddSavedLayout(string name, ViewMode viewMode, IEnumerable<object> dataBoxEntries, ViewAnglesEnum angleMode, CameraAngleEnum[] cameraOrder = null)
    {
      // Only DataBoxLayoutEntry items are kept and other objects are dropped silently. For
      // example, three objects with one matching entry store a single entry.
      var layoutEntries = dataBoxEntries.OfType<DataBoxLayoutEntry>().ToList();
      return _settingsModel.Gui.Layout.AddSavedLayout(name, viewMode, layoutEntries, angleMode, cameraOrder);
    }

    public bool RemoveSavedLayout(string layoutId) => _settingsModel.Gui.Layout.RemoveSavedLayout(layoutId);

    public IReadOnlyList<SavedLayout> GetSavedLayouts() => _settingsModel.Gui.Layout.SavedLayouts;

    public string SelectedLayoutId
    {
      get => _settingsModel.Gui.Layout.SelectedLayoutId;
      set
      {
        // The id is stored even when it is empty or unknown. Only a match with a saved layout
        // emits to LayoutToApply, so clearing the selection emits nothing.
        _settingsModel.Gui.Layout.SelectedLayoutId = value;
        if (string.IsNullOrEmpty(value))
          return;
        var layout = GetSavedLayouts().FirstOrDefault(l => l.ID == value);
        if (layout is null)
          return;
        _layoutToApplySubject.OnNext(layout);
      }
    }

    public void SaveChanges() => _settingsModel.Save();

    public async Task TrackLayoutAddedAsync(string name, ViewMode viewMode, ViewAnglesEnum angleMode, IEnumerable<object> dataBoxEntries, CameraAngleEnum[] cameraOrder = null)
    {
      // Unlike AddSavedLayout, this reports the runtime type name of every entry, not only
      // DataBoxLayoutEntry ones. The lazy query is enumerated when it is joined with '|' below.
      var widgetTypes = dataBoxEntries.Select(entry => entry.GetType().Name);
      // A null camera order is reported as "None". Otherwise the enum values are joined with ", ".
      var cameraOrderText = cameraOrder != null ? string.Join(", ", cameraOrder) : "None";
      await _analyticsFactory.CreateForFeatureUsage().CollectFeatureUsageAsync(
          FeatureUsageCategoryEnum.Widgets,
          FeatureUsageEnum.CustomLayout,
          FeatureUsageActionEnum.LayoutAdded,
          "Name: " + name,
          $"View Mode: {viewMode}",
          $"Angle Mode: {angleMode}",
          "Camera Order: " + cameraOrderText,
          "Databox Entries: " + string.Join('|', widgetTypes)
      );
    }

    public async Task TrackLayoutAppliedAsync()
    {
      await _analyticsFactory.CreateForFeatureUsage().CollectFeatureUsageAsync(
        FeatureUsageCategoryEnum.Widgets,
        FeatureUsageEnum.CustomLayout,
        FeatureUsageActionEnum.LayoutApplied
      );
    }

    public async Task TrackLayoutDeletedAsync()
    {
      await _analyticsFactory.CreateForFeatureUsage().CollectFeatureUsageAsync(
        FeatureUsageCategoryEnum.Widgets,
        FeatureUsageEnum.CustomLayout,
        FeatureUsageActionEnum.LayoutDeleted
      );
    }

    public IObservable<SavedLayout> LayoutToApply => _layoutToApplySubject;

    private void NotifyAnalysisViewModeChanged()
    {
      if (string.IsNullOrEmpty(SelectedLayoutId))
        return;
      // Emits nothing when the selected id no longer matches any saved layout, for example after
      // that layout was removed.
      var layout = GetSavedLayouts().FirstOrDefault(l => l.ID == SelectedLayoutId);
      if (layout is not null)
        _layoutToApplySubject.OnNext(layout);
    }

    public void Dispose()
    {
      // The flag makes repeated Dispose calls no-ops.
      if (_isDisposed)
        return;
      _isDisposed = true;
      _layoutToApplySubject?.Dispose();
      _cds?.Dispose();
    }
  }
}
