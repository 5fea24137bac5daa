/*
 * A menu user control whose load and unload behavior is handed to a MenuViewInteractionController.
 * Bind must be called first to create that controller. Until then, ExplicitLoad and ExplicitUnload
 * do nothing.
 */
using TelnoRen.Present.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TelnoRen.Present.GUI.Controllers;
using TelnoRen.Present.GUI.Converters;

namespace TelnoRen.Present.GUI.Views
{
    /// <summary>
    /// Interaction logic for MenuView.xaml
    /// </summary>
    public partial class MenuView : UserControl, IExplicitLoadUnload
    {
        /// <summary>
        /// Stays null until Bind runs.
        /// </summary>
        private MenuViewInteractionController interaction;

        public MenuView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each call replaces any earlier controller with a new one built from the GUI and this
        /// view.
        /// </summary>
        public void Bind(TelnoRenMainGui gui)
        {
            this.interaction = new MenuViewInteractionController(gui, this);
        }

        #region IExplicitLoadUnload Members

        public void ExplicitLoad()
        {
            // The null check lets load run before Bind without throwing.
            if (this.interaction != null)
            {
                this.interaction.ExplicitLoad();
            }
        }

        public void ExplicitUnload()
        {
            if (this.interaction != null)
            {
                this.interaction.ExplicitUnload();
            }
        }

        #endregion
    }
}
