/*
 * Hands this view's explicit load and unload to a SimpleSessionInteractionController that Bind
 * creates, so Bind must run before ExplicitLoad or ExplicitUnload, both of which use that
 * controller.
 */
using System.ComponentModel;
using TelnoRen.Present.GUI.Controllers;

namespace TelnoRen.Present.GUI.Views
{
    public partial class SimpleSessionView
    {
        private SimpleSessionInteractionController interaction;

        public SimpleSessionView()
        {
            InitializeComponent();
        }

        public void Bind(TelnoRenMainGui ownerWindow)
        {
            interaction = new SimpleSessionInteractionController(ownerWindow, this);
            // Also unloads the controller when the owner window begins closing, even if
            // ExplicitUnload is never called directly.
            ownerWindow.Closing += (object sender, CancelEventArgs e) => interaction.ExplicitUnload();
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
