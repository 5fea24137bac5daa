/*
 * A WPF user control that shows up to four viewport windows, each with a selector list that picks
 * the view model it displays. The template's visual state follows CurrentViewAngles, and after
 * each change the view model in any slot at or past that count is disabled. Items from
 * ContentDataContexts are pushed, in order, into the four selector lists and SelectedContent1..4,
 * and are pushed again whenever an observable source collection changes. When the user picks an
 * item in one list that another list already shows, the two lists swap items and
 * ReorderedContentDataContexts is published with the new slot order. The zoom menu state follows
 * ZoomingEnabled, and four angle popups open and close through flags kept in step with their
 * Opened and Closed events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using MelraLin.WpfFramework.Helpers;
using MotionCatalyst.Present.UserControls;
using MotionCatalyst.Settings.Gui;
using TelnoRen.ViewModel.Interfaces;
using ViewAnglesEnum = TelnoRen.ViewModel.Interfaces.ViewAnglesEnum;

namespace MotionCatalyst.Present.UserControls
{
    [TemplateVisualState(Name = "Single", GroupName = "ViewStates")]
    [TemplateVisualState(Name = "Dual", GroupName = "ViewStates")]
    [TemplateVisualState(Name = "Triple", GroupName = "ViewStates")]
    [TemplateVisualState(Name = "Quadruple", GroupName = "ViewStates")]
    public sealed partial class ViewPortView : UserControl
    {
        /// <summary>
        /// The four selector lists in slot order; index n matches SelectedContent(n+1) and the nth
        /// angle popup. It is filled in the constructor after InitializeComponent, so the named
        /// elements already exist.
        /// </summary>
        private readonly List<Selector> _radioButtonLists;
        // ReSharper disable InconsistentNaming
        private bool _isAnglePopup1Open = false;
        /// <summary>
        /// Each flag mirrors its popup's open state. The Opened and Closed handlers set it, so it
        /// stays correct even when a popup closes without the toggle handler being called.
        /// </summary>
        private bool _isAnglePopup2Open = false;
        private bool _isAnglePopup3Open = false;
        private bool _isAnglePopup4Open = false;
        // ReSharper restore InconsistentNaming

        public static readonly DependencyProperty ZoomingEnabledProperty =
            For<ViewPortView>.Register(o => o.ZoomingEnabled,
                                       false,
                                       OnZoomingEnabledChanged);

        /// <summary>
        /// Property-changed callback that passes the new value to the instance to switch the zoom
        /// menu visual state.
        /// </summary>
        private static void OnZoomingEnabledChanged(ViewPortView arg1, DependencyPropertyChangedEventArgs<bool> arg2)
        {
            arg1.SetZoomingEnabled(arg2.NewValue);
        }

        public bool ZoomingEnabled
        {
            // Falls back to false if the stored value is null.
            get { return (bool)(GetValue(ZoomingEnabledProperty) ?? false); }
            set { SetValue(ZoomingEnabledProperty, value); }
        }

        private void SetZoomingEnabled(bool zoomEnabled)
        {
            // The names of the ShowZoomMenu and HideZoomMenu elements serve as the visual state
            // names, and the transition is animated because the last argument is true.
            VisualStateManager.GoToState(this,
                                         zoomEnabled ? nameof(ShowZoomMenu) : nameof(HideZoomMenu),
                                         true);
        }

        /// <summary>
        /// Assigning a new sequence moves the collection-change subscription to it and fills the
        /// slots from it again.
        /// </summary>
        public static readonly DependencyProperty ContentDataContextsProperty =
            For<ViewPortView>.Register<IEnumerable<IViewPortWindowVM>>(v => v.ContentDataContexts,
                                                                       null,
                                                                       FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender,
                                                                       HandleContentDataContextsChanged);

        public IEnumerable<IViewPortWindowVM> ContentDataContexts
        {
            get { return (IEnumerable<IViewPortWindowVM>)GetValue(ContentDataContextsProperty); }
            set { SetValue(ContentDataContextsProperty, value); }
        }

        /// <summary>
        /// Written by HandleSelectionChanged with the four selected items in slot order, with null
        /// where a list has no selection.
        /// </summary>
        public static readonly DependencyProperty ReorderedContentDataContextsProperty =
            For<ViewPortView>.Register(v => v.ReorderedContentDataContexts,
                                       new List<IViewPortWindowVM>(),
                                       FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender);

        public List<IViewPortWindowVM> ReorderedContentDataContexts
        {
            private get { return (List<IViewPortWindowVM>)GetValue(ReorderedContentDataContextsProperty); }
            set { SetValue(ReorderedContentDataContextsProperty, value); }
        }

        /// <summary>
        /// Slot 0's view model, taken from the first item of ContentDataContexts.
        /// </summary>
        public static readonly DependencyProperty SelectedContent1Property =
            For<ViewPortView>.Register<IViewPortWindowVM>(v => v.SelectedContent1,
                                                          null,
                                                          FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender);

        public IViewPortWindowVM SelectedContent1
        {
            get { return (IViewPortWindowVM)GetValue(SelectedContent1Property); }
            set { SetValue(SelectedContent1Property, value); }
        }

        public static readonly DependencyProperty SelectedContent2Property =
            For<ViewPortView>.Register<IViewPortWindowVM>(v => v.SelectedContent2,
                                                          null,
                                                          FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender);

        public IViewPortWindowVM SelectedContent2
        {
            get { return (IViewPortWindowVM)GetValue(SelectedContent2Property); }
            set { SetValue(SelectedContent2Property, value); }
        }

        public static readonly DependencyProperty SelectedContent3Property =
            For<ViewPortView>.Register<IViewPortWindowVM>(v => v.SelectedContent3,
                                                          null,
                                                          FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender);

        public IViewPortWindowVM SelectedContent3
        {
            get { return (IViewPortWindowVM)GetValue(SelectedContent3Property); }
            set { SetValue(SelectedContent3Property, value); }
        }

        public static readonly DependencyProperty SelectedContent4Property =
            For<ViewPortView>.Register<IViewPortWindowVM>(v => v.SelectedContent4,
                                                          null,
                                                          FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender);

        public IViewPortWindowVM SelectedContent4
        {
            get { return (IViewPortWindowVM)GetValue(SelectedContent4Property); }
            set { SetValue(SelectedContent4Property, value); }
        }

        private static void HandleContentDataContextsChanged(ViewPortView d, DependencyPropertyChangedEventArgs<IEnumerable<IViewPortWindowVM>> e)
        {
            d.HandleContentsChanged(e.OldValue, e.NewValue);
        }

        /// <summary>
        /// The handler is removed from the old collection before it is added to the new one, so
        /// only the current source triggers a refill. When newValue is null, the slots keep their
        /// last values.
        /// </summary>
        private void HandleContentsChanged(IEnumerable<IViewPortWindowVM> oldValue, IEnumerable<IViewPortWindowVM> newValue)
        {
            if (oldValue is INotifyCollectionChanged notifyOld)
                notifyOld.CollectionChanged -= HandleContentsChanged;

            if (newValue != null)
            {
                if (newValue is INotifyCollectionChanged notifyNew)
                    notifyNew.CollectionChanged += HandleContentsChanged;

                HandleContentsChanged(newValue);
            }
        }
        /// <summary>
        /// Item n goes to selector list n and to SelectedContent(n+1). Items past the fourth are
        /// ignored, and with fewer items the later slots are left as they were. For example, with
        /// items A, B and C, lists 0 to 2 get A, B and C, and slot 3 is left unchanged.
        /// </summary>
        private void HandleContentsChanged(IEnumerable<IViewPortWindowVM> newValue)
        {
            int i = 0;
            foreach (var vm in newValue)
            {
                if (i >= _radioButtonLists.Count)
                    break;

                // Assigning only on a difference keeps unchanged slots from raising
                // SelectionChanged, which would start the swap logic in HandleSelectionChanged.
                if (_radioButtonLists[i] != null && _radioButtonLists[i].SelectedItem != vm)
                {
                    _radioButtonLists[i].SelectedItem = vm;
                }

                switch (i)
                {
                    case 0:
                        SelectedContent1 = vm;
                        break;
                    case 1:
                        SelectedContent2 = vm;
                        break;
                    case 2:
                        SelectedContent3 = vm;
                        break;
                    case 3:
                        SelectedContent4 = vm;
                        break;
                }
                i++;
            }
        }

        /// <summary>
        /// Any change to the collection, whatever its action, refills all slots from the property's
        /// current value rather than from the event arguments.
        /// </summary>
        private void HandleContentsChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            HandleContentsChanged(ContentDataContexts);
        }

        public static readonly DependencyProperty ContentTemplateProperty =
            For<ViewPortView>.Register<DataTemplate>(v => v.ContentTemplate, null);

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        public ViewPortView()
        {
            InitializeComponent();
            _radioButtonLists = new List<Selector>
                                        {
                                            CameraSelectorListBox1,
                                            CameraSelectorListBox2,
                                            CameraSelectorListBox3,
                                            CameraSelectorListBox4
                                        };

            // Keep each flag in step with its popup however the popup is opened or closed.
            Angle1Popup.Closed += (_, _) => _isAnglePopup1Open = false;
            Angle1Popup.Opened += (_, _) => _isAnglePopup1Open = true;
            Angle2Popup.Closed += (_, _) => _isAnglePopup2Open = false;
            Angle2Popup.Opened += (_, _) => _isAnglePopup2Open = true;
            Angle3Popup.Closed += (_, _) => _isAnglePopup3Open = false;
            Angle3Popup.Opened += (_, _) => _isAnglePopup3Open = true;
            Angle4Popup.Closed += (_, _) => _isAnglePopup4Open = false;
            Angle4Popup.Opened += (_, _) => _isAnglePopup4Open = true;
        }

        #region CurrentViewAngles
        /// <summary>
        /// The setter runs only when the property is set through this wrapper. Bindings and styles
        /// call SetValue directly, so they depend on the SetMode callback instead.
        /// </summary>
        public ViewAnglesEnum CurrentViewAngles
        {
            // Falls back to None if the stored value is null.
            get { return (ViewAnglesEnum)(GetValue(CurrentViewAnglesProperty) ?? ViewAnglesEnum.None); }
            set
            {
                SetValue(CurrentViewAnglesProperty, value);
                GoToState(value);
                UpdateWindowsEnabledState();
            }
        }

        /// <summary>
        /// The default is Single. SetMode moves the control to the matching visual state whenever
        /// the value changes.
        /// </summary>
        public static readonly DependencyProperty CurrentViewAnglesProperty =
            For<ViewPortView>.Register(v => v.CurrentViewAngles,
                                       ViewAnglesEnum.Single,
                                       FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender,
                                       SetMode);
        #endregion

        /// <summary>
        /// The visual states live in the template, so the current mode is applied again once the
        /// template exists, because a state change tried before then cannot find them.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            GoToState(CurrentViewAngles);
        }

        private void GoToState(ViewAnglesEnum value)
        {
            // The state name is the enum value's name, and the change happens without transition
            // animations. When no state with that name exists, the failure is only logged.
            bool success = VisualStateManager.GoToState(this, value.ToString(), false);
            if (!success)
            {
                MotionCatalyst.Logging.Log.Present.Error($"Failed to go to state {value}");
            }
            UpdateWindowsEnabledState();
        }

        private static void SetMode(ViewPortView dependencyObject, DependencyPropertyChangedEventArgs<ViewAnglesEnum> dependencyPropertyChangedEventArgs)
        {
            dependencyObject.UpdateViewMode();
        }

        private void UpdateViewMode()
        {
            GoToState(CurrentViewAngles);
        }

        /// <summary>
        /// The first handler to see the event marks it handled, so later invocations for the same
        /// bubbling event return early. The work is posted at Background priority so it runs after
        /// the current selection change has finished.
        /// </summary>
        private void HandleSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Handled)
                return;

            e.Handled = true;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Looks for a list other than the sender that already shows the newly added item.
                // When AddedItems is empty the middle filter rejects every list, so the result is
                // null.
                var otherList = _radioButtonLists.Where(radioButtonList => !Equals(radioButtonList, sender))
                                                 .Where(_ => e.AddedItems.Count > 0)
                                                 .FirstOrDefault(radioButtonList => radioButtonList.SelectedItem == e.AddedItems[0]);
                // Swap example: the sender changes from X to Y while another list shows Y, so that
                // list is given X and the two slots trade items.
                if (e.RemovedItems.Count > 0 &&
                    otherList != null)
                {
                    // Reorder two items in list
                    if (e.RemovedItems[0] is IViewPortWindowVM vm)
                    {
                        // The null step makes the next assignment a real change, so
                        // SelectionChanged fires for vm.
                        otherList.SelectedItem = null; // Force selection change even if VM in other list is selected
                        otherList.SelectedItem = vm;
                    }
                }
                // Tells the newly selected view model that its slot has changed.
                if (e.AddedItems.Count > 0)
                    (e.AddedItems[0] as IViewPortWindowVM)?.AlertPositionChanged();

                // Slot membership may have changed, so the enabled flags are applied again for the
                // new order.
                UpdateWindowsEnabledState();

                // A new list instance is created each time so the dependency property sees a new
                // reference and raises its change notification.
                ReorderedContentDataContexts = new List<IViewPortWindowVM>
                {
                    CameraSelectorListBox1.SelectedItem as IViewPortWindowVM,
                    CameraSelectorListBox2.SelectedItem as IViewPortWindowVM,
                    CameraSelectorListBox3.SelectedItem as IViewPortWindowVM,
                    CameraSelectorListBox4.SelectedItem as IViewPortWindowVM,
                };
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Slot i is enabled when i is less than the integer value of CurrentViewAngles. For
        /// example, if that value is 2, slots 0 and 1 are enabled and slots 2 and 3 are disabled.
        /// </summary>
        private void UpdateWindowsEnabledState()
        {
            for (int i = 0; i < 4; i++)
            {
                SetEnabledStateForVM(i, i < (int)CurrentViewAngles);
            }
        }

        /// <summary>
        /// Sets Enabled on the view model selected in list i. A slot with no view model is skipped,
        /// and an index outside 0 to 3 throws ArgumentException.
        /// </summary>
        private void SetEnabledStateForVM(int i, bool b)
        {
            switch (i)
            {
                case 0:
                    if (CameraSelectorListBox1.SelectedItem is IViewPortWindowVM vm1)
                    {
                        vm1.Enabled = b;
                        return;
                    }
                    break;
                case 1:
                    if (CameraSelectorListBox2.SelectedItem is IViewPortWindowVM vm2)
                    {
                        vm2.Enabled = b;
                        return;
                    }
                    break;
                case 2:
                    if (CameraSelectorListBox3.SelectedItem is IViewPortWindowVM vm3)
                    {
                        vm3.Enabled = b;
                        return;
                    }
                    break;
                case 3:
                    if (CameraSelectorListBox4.SelectedItem is IViewPortWindowVM vm4)
                    {
                        vm4.Enabled = b;
                        return;
                    }
                    break;
                default:
                    throw new ArgumentException("vm does not exist " + i);
            }
        }

        /// <summary>
        /// Inverts the flag and applies it to the popup. Because the Closed handler clears the
        /// flag, the next click after an outside close opens the popup again rather than closing
        /// it.
        /// </summary>
        private void ShowHideAnglePopup1(object sender, RoutedEventArgs e)
        {
            _isAnglePopup1Open = !_isAnglePopup1Open;
            Angle1Popup.IsOpen = _isAnglePopup1Open;
        }
        private void ShowHideAnglePopup2(object sender, RoutedEventArgs e)
        {
            _isAnglePopup2Open = !_isAnglePopup2Open;
            Angle2Popup.IsOpen = _isAnglePopup2Open;
        }
        private void ShowHideAnglePopup3(object sender, RoutedEventArgs e)
        {
            _isAnglePopup3Open = !_isAnglePopup3Open;
            Angle3Popup.IsOpen = _isAnglePopup3Open;
        }
        private void ShowHideAnglePopup4(object sender, RoutedEventArgs e)
        {
            _isAnglePopup4Open = !_isAnglePopup4Open;
            Angle4Popup.IsOpen = _isAnglePopup4Open;
        }
    }
}
