/*
 * Shows up to four view-port slots, each with a combo box that chooses which window view model
 * fills it. Assigning or changing ContentDataContexts pushes its items in order into the combo
 * boxes and into SelectedContent1 to SelectedContent4. Changing CurrentViewAngles moves the
 * template to the visual state of that name, raises ViewModeChanged and enables only the slots up
 * to the mode's integer value. Choosing an item in one combo box that another slot already shows
 * swaps the two, alerts both view models and publishes the slot order through
 * ReorderedContentDataContexts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TelnoRen.Model.Interfaces.Video;
using TelnoRen.Present.Common.Helpers;
using TelnoRen.Present.GUI.Animation;
using TelnoRen.Utilities.DesignPatterns;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.GUI.UserControls
{
    [TemplateVisualState(Name = "Single", GroupName = "ViewStates")]
    [TemplateVisualState(Name = "Dual", GroupName = "ViewStates")]
    [TemplateVisualState(Name = "Triple", GroupName = "ViewStates")]
    [TemplateVisualState(Name = "Quadruple", GroupName = "ViewStates")]
    public partial class ViewPortView
    {
        /// <summary>
        /// Bindings and styles set the value without calling the CLR setter, so the SetMode
        /// callback is what reacts to them; both routes end in GoToState.
        /// </summary>
        public static readonly DependencyProperty CurrentViewAnglesProperty =
            DependencyProperty.Register("CurrentViewAngles", typeof(ViewAnglesEnum), typeof(ViewPortView),
                                        new FrameworkPropertyMetadata(ViewAnglesEnum.Single,
                                                                      FrameworkPropertyMetadataOptions.AffectsArrange |
                                                                      FrameworkPropertyMetadataOptions.AffectsRender,
                                                                      SetMode));

        /// <summary>
        /// The default collection is created once, for the metadata; the constructor replaces it
        /// with a collection for each control, and every assignment runs
        /// HandleContentDataContextsChanged to move the CollectionChanged subscription.
        /// </summary>
        public static readonly DependencyProperty ContentDataContextsProperty = DependencyProperty.Register(
            "ContentDataContexts",
            typeof(ObservableCollection<IViewPortWindowVM>),
            typeof(ViewPortView),
            new FrameworkPropertyMetadata(
                new ObservableCollection<IViewPortWindowVM>(),
                FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender,
                HandleContentDataContextsChanged));

        /// <summary>
        /// HandleSelectionChanged writes a fresh list of the four slot selections here, so a
        /// binding can read the order the user arranged.
        /// </summary>
        public static readonly DependencyProperty ReorderedContentDataContextsProperty = DependencyProperty.Register(
            "ReorderedContentDataContexts",
            typeof(List<IViewPortWindowVM>),
            typeof(ViewPortView),
            new FrameworkPropertyMetadata(
                new List<IViewPortWindowVM>(),
                FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Only HandleContentsChanged assigns this, from the first collection item;
        /// GetMainViewPortControlNum reports its position as the main view port.
        /// </summary>
        public static readonly DependencyProperty SelectedContent1Property =
            DependencyProperty.Register(
                                        "SelectedContent1",
                                        typeof(IViewPortWindowVM),
                                        typeof(ViewPortView),
                                        new FrameworkPropertyMetadata(
                                            null,
                                            FrameworkPropertyMetadataOptions.AffectsArrange |
                                            FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty SelectedContent2Property =
            DependencyProperty.Register(
                                        "SelectedContent2",
                                        typeof(IViewPortWindowVM),
                                        typeof(ViewPortView),
                                        new FrameworkPropertyMetadata(
                                            null,
                                            FrameworkPropertyMetadataOptions.AffectsArrange |
                                            FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty SelectedContent3Property =
            DependencyProperty.Register(
                                        "SelectedContent3",
                                        typeof(IViewPortWindowVM),
                                        typeof(ViewPortView),
                                        new FrameworkPropertyMetadata(
                                            null,
                                            FrameworkPropertyMetadataOptions.AffectsArrange |
                                            FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty SelectedContent4Property =
            DependencyProperty.Register(
                                        "SelectedContent4",
                                        typeof(IViewPortWindowVM),
                                        typeof(ViewPortView),
                                        new FrameworkPropertyMetadata(
                                            null,
                                            FrameworkPropertyMetadataOptions.AffectsArrange |
                                            FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register(
            "ContentTemplate", typeof(DataTemplate), typeof(ViewPortView), new PropertyMetadata());

        /// <summary>
        /// The four slot combo boxes in slot order, so index i is slot i. The list is built before
        /// ContentDataContexts is assigned in the constructor, because the change callback indexes
        /// it.
        /// </summary>
        private readonly List<ComboBox> _radioButtonLists;

        
        public ObservableCollection<IViewPortWindowVM> ContentDataContexts
        {
            get { return (ObservableCollection<IViewPortWindowVM>) GetValue(ContentDataContextsProperty); }
            set { SetValue(ContentDataContextsProperty, value); }
        }

        public List<IViewPortWindowVM> ReorderedContentDataContexts
        {
            set { SetValue(ReorderedContentDataContextsProperty, value); }
        }

        public IViewPortWindowVM SelectedContent1
        {
            get { return (IViewPortWindowVM) GetValue(SelectedContent1Property); }
            set { SetValue(SelectedContent1Property, value); }
        }

        public IViewPortWindowVM SelectedContent2
        {
            get { return (IViewPortWindowVM) GetValue(SelectedContent2Property); }
            set { SetValue(SelectedContent2Property, value); }
        }

        public IViewPortWindowVM SelectedContent3
        {
            get { return (IViewPortWindowVM) GetValue(SelectedContent3Property); }
            set { SetValue(SelectedContent3Property, value); }
        }

        public IViewPortWindowVM SelectedContent4
        {
            get { return (IViewPortWindowVM) GetValue(SelectedContent4Property); }
            set { SetValue(SelectedContent4Property, value); }
        }

        private static void HandleContentDataContextsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctl = (ViewPortView) d;
            var oldValue = e.OldValue as ObservableCollection<IViewPortWindowVM>;
            var newValue = e.NewValue as ObservableCollection<IViewPortWindowVM>;
            ctl.HandleContentsChanged(oldValue, newValue);
        }

        /// <summary>
        /// Moves the CollectionChanged subscription from the old collection to the new one, then
        /// assigns items by position: item 0 goes to combo box 1 and SelectedContent1, item 1 to
        /// slot 2, and so on. The collection must hold at most four items, as a fifth index lies
        /// past _radioButtonLists. Slots beyond the item count keep what they showed before.
        /// </summary>
        private void HandleContentsChanged(ObservableCollection<IViewPortWindowVM> oldValue, ObservableCollection<IViewPortWindowVM> newValue)
        {
            if(oldValue != null)
            {
                oldValue.CollectionChanged -= HandleContentsChanged;
            }

            if (newValue != null)
            {
                newValue.CollectionChanged += HandleContentsChanged;
                int indexMapper = 0;

                foreach (var vm in newValue)
                {
                    _radioButtonLists[indexMapper].SelectedItem = vm;
                    switch( indexMapper )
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

                    ++indexMapper;
                }
            }
        }

        /// <summary>
        /// Any add, remove, move or reset re-runs the full mapping. Passing the same collection as
        /// old and new unsubscribes and then resubscribes, leaving one handler attached.
        /// </summary>
        private void HandleContentsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            HandleContentsChanged( ContentDataContexts, ContentDataContexts );
        }


        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate) GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        public ViewPortView()
        {
            InitializeComponent();
            _radioButtonLists = new List<ComboBox> {RadioButtonList1, RadioButtonList2, RadioButtonList3, RadioButtonList4};            
            // This assignment runs HandleContentDataContextsChanged, which subscribes to the new
            // collection in place of the shared default.
            ContentDataContexts = new ObservableCollection<IViewPortWindowVM>();
        }

        public ViewAnglesEnum CurrentViewAngles
        {
            get { return (ViewAnglesEnum) GetValue(CurrentViewAnglesProperty); }
            // When the value differs, SetValue already reaches GoToState through SetMode, so one
            // assignment can raise ViewModeChanged more than once.
            set
            {
                SetValue(CurrentViewAnglesProperty, value);
                GoToState(value, true);
                UpdateWindowsEnabledState();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Starts the newly applied template in the visual state that matches
            // CurrentViewAngles.
            GoToState(CurrentViewAngles, false);
        }

        private void GoToState(ViewAnglesEnum value, bool useTransitions)
        {
            // The enum member's name is used as the state name, so each ViewAnglesEnum member
            // needs a template state of the same name, such as Single or Quadruple.
            VisualStateController.GoToState(this, value.ToString());

            // Copying the delegate before the null check keeps a handler removed in between from
            // causing a null call.
            var changedEvent = ViewModeChanged;
            if ( changedEvent != null )
            {
                changedEvent( CurrentViewAngles );    
            }
            
            UpdateWindowsEnabledState();
        }

        public event Action<ViewAnglesEnum> ViewModeChanged;

        private static void SetMode(DependencyObject dependencyObject,
                                    DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ((ViewPortView) dependencyObject).UpdateViewMode();
        }

        private void UpdateViewMode()
        {
            GoToState(CurrentViewAngles, true);
        }

        /// <summary>
        /// Returns the zero-based position of SelectedContent1 in ContentDataContexts, or -1 when
        /// the collection is null or lacks it. With items A, B, C and SelectedContent1 set to B,
        /// the result is 1.
        /// </summary>
        public int GetMainViewPortControlNum()
        {
            if(ContentDataContexts == null) return -1;
            return Array.IndexOf(ContentDataContexts.ToArray(), SelectedContent1);
        }

        /// <summary>
        /// Keeps slot choices exclusive by swapping. Say slot 1 shows X and slot 3 shows Y, and the
        /// user chooses Y in slot 1: AddedItems is [Y], RemovedItems is [X], slot 3 is found and
        /// set to X. That raises a selection change of its own, in which no other slot holds X, so
        /// the swapping stops there.
        /// </summary>
        private void HandleSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // We don't need to handle the event in this function if we have modified the datacontext
            if(e.Handled) return; 

            // Stays null when nothing was added or no other slot shows the added item; then only
            // the notifications below run.
            Selector comboBoxInQuestion = null;
            foreach(var rbl in _radioButtonLists)
            {
                // we want to find a ComboBox that had its selection changed 
                // and the other ComboBox that selected the previous ComboBox selection
                if( rbl == sender ) continue; // skip if the comboBox that is changed

                // if the comboBox that has the same selected item as the position that is selected in the ui
                if( e.AddedItems.Count > 0 && rbl.SelectedItem == e.AddedItems[0] )
                {
                    // this gets swapped
                    comboBoxInQuestion = rbl;
                    break;
                }
            }

            // The first removed item is this slot's previous choice. It moves to the slot that
            // held the new choice, and both it and the added item are alerted that their positions
            // changed.
            if(e.RemovedItems.Count > 0)
            {
                var removedVM  = e.RemovedItems[0] as IViewPortWindowVM;
                if(comboBoxInQuestion != null)
                {
                    comboBoxInQuestion.SelectedItem = removedVM;
                }

                if(removedVM != null)
                {
                    removedVM.AlertPositionChanged();
                }
            }

            if( e.AddedItems.Count > 0)
            {
                var addedVM = e.AddedItems[0] as IViewPortWindowVM;
                if(addedVM != null)
                {
                    addedVM.AlertPositionChanged();
                }
            }

            // Enabled flags follow slots, not view models, so they are recomputed after the swap;
            // a view model moved into a slot outside the current mode becomes disabled.
            UpdateWindowsEnabledState();

            // A new list instance lets the dependency property see a changed value. Empty slots
            // contribute null, so the list always has four entries in slot order.
            ReorderedContentDataContexts = new List<IViewPortWindowVM>
                                           {
                                               RadioButtonList1.SelectedItem as IViewPortWindowVM,
                                               RadioButtonList2.SelectedItem as IViewPortWindowVM,
                                               RadioButtonList3.SelectedItem as IViewPortWindowVM,
                                               RadioButtonList4.SelectedItem as IViewPortWindowVM,
                                           };

            // Marking the event handled makes the early return above skip it if it reaches this
            // method again.
            e.Handled = true;
        }

        /// <summary>
        /// Slot i is enabled when i is at most the integer value of CurrentViewAngles. With a mode
        /// whose value is 1, slots 0 and 1 are enabled and slots 2 and 3 are disabled.
        /// </summary>
        private void UpdateWindowsEnabledState()
        {
            for(int i = 0; i < 4; ++i )
            {
                SetEnabledStateForVM( i, (i <= (int) CurrentViewAngles));    
            }
        }

        /// <summary>
        /// Sets Enabled on the view model shown in slot i. Empty slots and items that are not view
        /// models are skipped, and an index outside 0 to 3 throws ArgumentException.
        /// </summary>
        private void SetEnabledStateForVM(int i, bool b)
        {
            switch( i )
            {

                case 0:
                    var vm1 = RadioButtonList1.SelectedItem as IViewPortWindowVM;
                    if(vm1 != null)
                    {
                        vm1.Enabled = b;
                    }
                    break;
                case 1:
                    var vm2 = RadioButtonList2.SelectedItem as IViewPortWindowVM;
                    if(vm2 != null)
                    {
                        vm2.Enabled = b;
                    }
                    break;
                case 2:
                    var vm3 = RadioButtonList3.SelectedItem as IViewPortWindowVM;
                    if(vm3 != null)
                    {
                        vm3.Enabled = b;
                    }
                    break;
                case 3:
                    var vm4 = RadioButtonList4.SelectedItem as IViewPortWindowVM;
                    if (vm4 != null)
                    {
                        vm4.Enabled = b;
                    }
                    break;
                default:
                    throw new ArgumentException("vm does not exist " + i );
            }
        }

        /// <summary>
        /// On a right-button press, notifies the control's own DataContext, not a slot's view
        /// model, if it is an IVideoViewVM. The tunnelling preview event runs before child elements
        /// can handle the click.
        /// </summary>
        private void HandlePreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if(e.RightButton == MouseButtonState.Pressed)
            {
                var vm = DataContext as IVideoViewVM;
                if(vm != null)
                {
                    vm.RightButtonClicked();
                }
            }
        }

    }

}
