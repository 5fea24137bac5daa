/*
 * Hosts the main menu and ties it to an IMainMenuVM taken from the DataContext, both at
 * construction and whenever the DataContext changes. While bound, the view model's ShowAbout event
 * opens a modal About window built from the IHelpVM it passes. Pressing Escape returns to the
 * startup view, but only when a view model is bound and allows the view to close.
 */
using System.Windows.Input;
using MelraLin.WpfFramework.Managers;
using MotionCatalyst.Present.Dialogs;
using TelnoRen.Installation.Info;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Menu;
using System.Windows.Controls;




namespace MotionCatalyst.Present.UserControls.Views
{
    public sealed partial class MainMenuView : UserControl, IBindUserControl<IMainMenuVM>
    {
        #region Construction

        public MainMenuView()
        {
            InitializeComponent();

            // DataContextChanged is hooked only after this check, so a DataContext already present
            // when the constructor runs is bound here.
            if( DataContext is IMainMenuVM theViewModel )
            {
                Bind( theViewModel );
            }

            this.DataContextChanged += ViewDataContextChanged;

            this.KeyDown += OnKeyDown;
        }

        void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Without a bound view model, or when CanCloseView is false, the key is left
            // unhandled.
            if( e.Key == Key.Escape && _viewModel != null && _viewModel.CanCloseView)
            {
                _viewModel.NavigateToStartupView();
                // Marking the event handled stops the Escape press from routing any further.
                e.Handled = true;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the formatted product version.
        /// </summary>
        public string ProductVersion
        {
            get => ProductInformation.FormattedVersion;
        }

        #endregion

        #region Methods

        #region Binding and Lifecycle

        public void Bind( IMainMenuVM viewModel )
        {
            // The field is assigned before the null check, so Bind(null) clears the stored view
            // model.
            _viewModel = viewModel;

            if( _viewModel is null )
            {
                return;
            }

            _viewModel.ShowAbout += ShowAboutDialog;
        }

        public void Unbind( IMainMenuVM viewModel )
        {
            if( _viewModel is null )
            {
                return;
            }

            _viewModel.ShowAbout -= ShowAboutDialog;
        }

        private void ViewDataContextChanged( object sender, System.Windows.DependencyPropertyChangedEventArgs e )
        {
            // Handle the old data context
            if( e.OldValue is IMainMenuVM oldViewModel )
            {
                // Unbinding first means the replaced view model no longer opens About dialogs from
                // this view.
                Unbind( oldViewModel );
            }

            // Handle the new data context
            if( e.NewValue is IMainMenuVM newViewModel )
            {
                Bind( newViewModel );
            }
        }

        private void ShowAboutDialog( IHelpVM helpVM )
        {
            // ShowDialog blocks until the window closes, and the using declaration then disposes
            // it.
            using var aboutScreen = WindowManager.Instance.CreateChildWindow<AboutScreen, IHelpVM>( this, helpVM );
            aboutScreen.ShowDialog();
        }

        #endregion

        #endregion

        #region Fields

        /// <summary>
        /// Stays null until Bind runs, which OnKeyDown checks before using it.
        /// </summary>
        private IMainMenuVM _viewModel;

        #endregion
    }
}
