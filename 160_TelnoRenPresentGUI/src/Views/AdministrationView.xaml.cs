/*
 * Thin view that forwards its explicit load and unload calls to an
 * AdministrationInteractionController. Bind must be called first to create that controller, or the
 * forwarding calls have nothing to call.
 */
using System.Windows.Controls;
using TelnoRen.Present.Interfaces;
using TelnoRen.Present.GUI.Controllers;

namespace TelnoRen.Present.GUI.Views
{
    public partial class AdministrationView : UserControl, IExplicitLoadUnload
    {
        private AdministrationInteractionController interaction;

        public AdministrationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each call creates a new controller for this view and replaces any earlier one.
        /// </summary>
        public void Bind(TelnoRenMainGui telnoRenMainGui)
        {
            interaction = new AdministrationInteractionController(telnoRenMainGui, this);
        }

        public void ExplicitLoad()
        {
            interaction.ExplicitLoad();
        }

        public void ExplicitUnload()
        {
            interaction.ExplicitUnload();
        }
    }
}
