/*
 * Code-behind for the student administration view that hands loading and unloading over to an
 * interaction controller created in Bind.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.Present.Interfaces;
using TelnoRen.Present.GUI.Controllers;

namespace TelnoRen.Present.GUI.Views
{
    /// <summary>
    /// Interaction logic for AdminStudentsView.xaml
    /// </summary>
    public partial class AdminStudentsView : UserControl, IExplicitLoadUnload
    {
        private AdminStudentsInteractionController interaction = null;
        public AdminStudentsView() : base()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// Bind must run before ExplicitLoad or ExplicitUnload, since both call into the controller
        /// and the field is null until then.
        /// </summary>
        public void Bind(TelnoRenMainGui gui)
        {
            interaction = new AdminStudentsInteractionController(gui, this);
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
