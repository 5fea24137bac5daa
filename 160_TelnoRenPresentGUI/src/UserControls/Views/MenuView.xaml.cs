/*
 * Code-behind for the menu view. It creates its interaction controller once the XAML elements
 * exist and forwards each Loaded and Unloaded event to that controller's ExplicitLoad and
 * ExplicitUnload. WPF can raise these events more than once for the same control, so the
 * controller may receive several load and unload pairs.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.Present.GUI.Controllers;
using TelnoRen.Present.GUI.UserControls.Menu;

namespace TelnoRen.Present.GUI.UserControls.Views
{
    /// <summary>
    /// Interaction logic for MenuView.xaml
    /// </summary>
    public partial class MenuView : UserControl
    {
        /// <summary>
        /// Accessor for the Interaction Controller
        /// </summary>
        public MenuViewInteractionController Interaction { get; private set; }

        public MenuView()
        {
            InitializeComponent();
            Interaction = new MenuViewInteractionController(this);

            Loaded += (a, b) => { if (Interaction != null) Interaction.ExplicitLoad(); };
            Unloaded += (a, b) => { if (Interaction != null) Interaction.ExplicitUnload(); };
        }
    }
}
