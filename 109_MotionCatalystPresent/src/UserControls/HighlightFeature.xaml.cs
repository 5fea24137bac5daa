/*
 * Shows a badge over its content while the notification settings hold an unhidden highlighted
 * feature for its Group, and also for its Subject when one is set. Clicking a button inside it, or
 * selecting the ListBoxItem that contains it, hides that feature. Setting Group, Subject or
 * Settings, or loading the control, registers the feature with the settings object. A subscription
 * to the settings' feature collection then refreshes the badge on the UI thread. Registration
 * waits until the control is loaded, so values bound earlier are picked up in OnLoaded.
 */
using TelnoRen.ViewModel.Interfaces.Settings;
using MelraLin.WpfFramework.Extensions;
using DynamicData;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Reactive.Linq;
using DynamicData.Binding;
using System.Reactive.Disposables;
using MelraLin.WpfFramework.Helpers;
using TelnoRen.Utilities.Threads;
using TelnoRen.Utilities;
using System.Linq;

namespace MotionCatalyst.Present.UserControls;

public sealed partial class HighlightFeature : IDisposable
{
  /// <summary>
  /// Each of these three callbacks re-runs registration and the badge refresh, since Group, Subject
  /// and Settings can arrive in any order from binding.
  /// </summary>
  public static readonly DependencyProperty GroupProperty =
     For<HighlightFeature>.Register(v => v.Group, null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (ctx, e) =>
            {
              ctx.TryRegisterWithSettings();
              ctx.UpdateBadgeVisibility();
            });

  public static readonly DependencyProperty SubjectProperty =
      For<HighlightFeature>.Register(v => v.Subject, string.Empty, (ctx, e) =>
      {
        ctx.TryRegisterWithSettings();
        ctx.UpdateBadgeVisibility();
      });

  public static readonly DependencyProperty SettingsProperty =
      For<HighlightFeature>.Register(v => v.Settings, null,
          (ctx, e) =>
          {
            ctx.TryRegisterWithSettings();
            ctx.UpdateBadgeVisibility();
          });

  public static readonly DependencyProperty DynamicContentProperty =
    For<HighlightFeature>.Register(v => v.DynamicContent, null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault);

  public static readonly DependencyProperty BadgeVisibilityProperty =
    For<HighlightFeature>.Register(v=>v.BadgeVisibility, Visibility.Collapsed, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault);

  public static readonly DependencyProperty BadgeMarginProperty =
    For<HighlightFeature>.Register(v=>v.BadgeMargin, new Thickness(0,5,5,0), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault);

  private readonly DisposableGroup _cds = [];
  /// <summary>
  /// Holds the single live subscription to the current Settings, and assigning a new one disposes
  /// the previous one.
  /// </summary>
  private readonly SerialDisposable _subscription = new();
  /// <summary>
  /// False until Loaded and again after Unloaded, and TryRegisterWithSettings does nothing while it
  /// is false.
  /// </summary>
  private bool _isLoaded;
  /// <summary>
  /// The Settings, Group and Subject last passed to RegisterHighlightFeature, kept so the same
  /// combination is not registered twice.
  /// </summary>
  private INotificationSettingsVM? _registeredSettings;
  private string? _registeredGroup;
  private string? _registeredSubject;

  public HighlightFeature()
  {
    InitializeComponent();
    Loaded += OnLoaded;
    Unloaded += OnUnloaded;
  }

  private void OnLoaded(object sender, RoutedEventArgs e)
  {
    _isLoaded = true;
    TryRegisterWithSettings();
    UpdateBadgeVisibility();
    // A button click that bubbles up from the content hides the feature through
    // OnElementRaiseEvent.
    AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnElementRaiseEvent));

    // Selecting the enclosing ListBoxItem also hides the feature, and without such an ancestor
    // only clicks do.
    var parent = this.GetVisualAncestor<ListBoxItem>();
    if (parent == null) return;
    
    parent.Selected += OnElementRaiseEvent; 
  }

  private void TryRegisterWithSettings()
  {
    if (!_isLoaded || Settings == null || string.IsNullOrEmpty(Group))
      return;

    // Only a different Settings instance needs a new subscription. For example, with the same
    // Settings and Subject changing from "A" to "B", alreadyRegistered is false, so the new pair
    // is registered, but the existing subscription stays.
    var needsSubscriptionSetup = _registeredSettings != Settings;
    var alreadyRegistered = _registeredSettings == Settings && 
                           _registeredGroup == Group && 
                           _registeredSubject == Subject;

    if (alreadyRegistered)
      return;

    _registeredSettings = Settings;
    _registeredGroup = Group;
    _registeredSubject = Subject;

    Settings.RegisterHighlightFeature(Group, Subject);

    if (!needsSubscriptionSetup)
      return;

    // Collection changes move to the UI scheduler before UpdateBadgeVisibility sets the dependency
    // property, and changes for other groups are filtered out.
    _subscription.Disposable = Settings.HighlightedFeatures
      .ToObservableChangeSet()
      .ObserveOn(ThreadingDiscipline.UiScheduler)
      .Filter(x=>x.Group == Group)
      .Subscribe(_ => UpdateBadgeVisibility());
  }

  private void OnUnloaded(object sender, RoutedEventArgs e)
  {
    // With the flag cleared, later property changes skip registration until the next Loaded.
    _isLoaded = false;
    // A new delegate instance still removes the handler added in OnLoaded, because delegates
    // compare equal by target and method.
    RemoveHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnElementRaiseEvent));
    
    var parent = this.GetVisualAncestor<ListBoxItem>();
    if (parent == null) return;
    
    parent.Selected -= OnElementRaiseEvent; 
  }

  public string Group
  {
    get => (string)GetValue(GroupProperty);
    set => SetValue(GroupProperty, value);
  }

  public string Subject
  {
    get => (string)GetValue(SubjectProperty);
    set => SetValue(SubjectProperty, value);
  }

  public INotificationSettingsVM? Settings
  {
    get => (INotificationSettingsVM)GetValue(SettingsProperty);
    set => SetValue(SettingsProperty, value);
  }

  public object? DynamicContent
  {
    get => GetValue(DynamicContentProperty);
    set => SetValue(DynamicContentProperty, value);
  }

  public Visibility BadgeVisibility
  {
    get => (Visibility)GetValue(BadgeVisibilityProperty);
    set => SetValue(BadgeVisibilityProperty, value);
  }

  public Thickness BadgeMargin
  {
    get => (Thickness)GetValue(BadgeMarginProperty);
    set => SetValue(BadgeMarginProperty, value);
  }

  private void OnElementRaiseEvent(object sender, RoutedEventArgs e)
  {
    // Without Settings or a Group there is nothing to hide, but the badge is still refreshed.
    if (Settings != null && !string.IsNullOrEmpty(Group))
    {
      Settings.HideHighlightedFeature(Group, Subject);
    }
    UpdateBadgeVisibility();
  }

  private void UpdateBadgeVisibility()
  {
    // A missing Settings or an empty Group always collapses the badge.
    if (Settings == null || string.IsNullOrEmpty(Group))
    {
      BadgeVisibility = Visibility.Collapsed;
      return;
    }
    
    BadgeVisibility = ShouldBeVisible() ? Visibility.Visible : Visibility.Collapsed;
  }
  
  /// <summary>
  /// For example, with Group "G" and the features (G, A, hidden) and (G, B, not hidden), a blank
  /// Subject shows the badge, Subject "A" collapses it, and a Subject with no matching feature also
  /// collapses it.
  /// </summary>
  private bool ShouldBeVisible()
  {
    // If subject is not specified, show badge if ANY feature in this group is visible
    if (string.IsNullOrWhiteSpace(Subject))
    {
      return Settings!.HighlightedFeatures.Where(x => x.Group == Group).Any(x => x.Hidden == false);
    }
    
    // If subject IS specified, show badge only if THIS specific feature (group+subject) is visible
    var feature = Settings!.HighlightedFeatures
      .FirstOrDefault(x => x.Group == Group && x.Subject == Subject);
      
    return feature != null && feature.Hidden == false;
  }

  /// <summary>
  /// Disposing ends the settings subscription, which Unloaded alone leaves running.
  /// </summary>
  public void Dispose()
  {
    _subscription.Dispose();
    _cds?.Dispose();
  }
}
