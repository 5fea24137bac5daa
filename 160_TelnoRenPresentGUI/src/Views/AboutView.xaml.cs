/*
 * An about screen that shows the product version and a fixed database version, and returns to the
 * menu tab on any key or mouse press. Bind must supply the main window before input arrives,
 * because every handler switches tabs through it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelnoRen.Installation;

namespace TelnoRen.Present.GUI.Views
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl
    {
        /// <summary>
        /// Set only by Bind; null until then.
        /// </summary>
        private TelnoRenMainGui _gui;

        public AboutView()
        {
            InitializeComponent();
            AppVersionLabel.Content = ProductInformation.Version;
            DbVersionLabel.Content = 13;

            Loaded += AboutView_Loaded;
        }

        void AboutView_Loaded(object sender, RoutedEventArgs e)
        {
            this.PreviewMouseDown += AboutView_PreviewMouseDown;
            // Keyboard focus lets key presses reach this view.
            FocusBox.Focus();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            _gui.MainTab.SelectedItem = _gui.MenuScreenTab;
            // Marks the key consumed so it isn't routed further.
            e.Handled = true;
            base.OnKeyDown(e);
        }

        void AboutView_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _gui.MainTab.SelectedItem = _gui.MenuScreenTab;
        }

        public void Bind(TelnoRenMainGui gui)
        {
            _gui = gui;
        }


        private void LayoutRoot_KeyDown(object sender, KeyEventArgs e)
        {
            _gui.MainTab.SelectedItem = _gui.MenuScreenTab;
        }
    }
}
