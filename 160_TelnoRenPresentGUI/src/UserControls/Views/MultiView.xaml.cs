/*
 * Code-behind for a view that handles its view model's ImportSwings event by showing a modal
 * please-wait dialog for each import session, and that switches visual states from its ViewMode
 * dependency property. Bind and Unbind keep the event subscription in step with DataContext, so
 * the handler is attached only to the current view model. ImportFiles uses _vm, which is set while
 * that subscription is live.
 */
using System.Windows;
using TelnoRen.Model.Interfaces;
using TelnoRen.Present.MyDialogs;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.GUI.UserControls.Views
{
    public partial class MultiView
    {
         #region Constructor

        public MultiView()
        {
            InitializeComponent();
            // DataContext may already hold a value before the change handler is attached, so it is
            // bound once here; a null or non-matching value just leaves _vm null.
            Bind(DataContext);
            DataContextChanged += VideoViewDataContextChanged;
        }

        #endregion

        #region Binding

        private void VideoViewDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing from the old view model first stops a replaced view model from still
            // raising imports into this view.
            Unbind(e.OldValue);
            Bind(e.NewValue);
        }

        private void Bind(object dataContext)
        {
            _vm = dataContext as IMultiViewVM;
            if (_vm != null)
            {
                _vm.ImportSwings += ImportFiles;
            }
        }

        private void Unbind(object oldValue)
        {
            var oldDc = oldValue as IMultiViewVM;
            if (oldDc != null)
            {
                oldDc.ImportSwings -= ImportFiles;
            }
            // Cleared even when the old value was not an IMultiViewVM; Bind then sets it from the
            // new value.
            _vm = null;
        }

        #endregion

        #region Interface

        public MultiViewModeEnum ViewMode
        {
            get { return (MultiViewModeEnum) GetValue(ViewModeProperty); }
            set { SetValue(ViewModeProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="ViewMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewModeProperty =
            DependencyProperty.Register("ViewMode", typeof(MultiViewModeEnum), typeof(MultiView),
                new PropertyMetadata(MultiViewModeEnum.SingleSwing, 
                    (d, e) =>
                        {
                            var mv = d as MultiView;
                            if (mv == null)
                            {
                                return;
                            }

                            // WPF calls this only when the value changes, so the default
                            // SingleSwing state is not applied through this path.
                            mv.SetVisualState(e.NewValue);
                        }));
        
        private void SetVisualState(object newValue)
        {
            var selectedViewMode = (MultiViewModeEnum) newValue;
            // The enum member's name is used directly as the visual state name under LayoutRoot,
            // and true animates the transition.
            VisualStateManager.GoToElementState(LayoutRoot, selectedViewMode.ToString(), true);
        } 


        #endregion

        #region Import

        private void ImportFiles(string[] filenames, IStudent selectedStudent)
        {
            // When ShowDialog returns, both the dialog and the import session are disposed, the
            // session last because it was created first.
            using(var vm = _vm.StartNewImportSession(filenames, selectedStudent))
            using (var exportImportPleaseWait = new ExportImportPleaseWaitDialog
                                                    {
                                                        Owner = Window.GetWindow(this),
                                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                                        DataContext = vm
                                                    })
            {
                exportImportPleaseWait.ShowDialog();
            }
        }

        #endregion

        #region Members

        private IMultiViewVM _vm;
    
        #endregion
    }
}
