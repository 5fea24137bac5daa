/*
 * Window with no logic beyond its constructor, which builds the controls from its generated
 * layout.
 */
using System.Windows;

namespace TelnoRen.Present.GUI.Wizards.ImportDV {
    /// <summary>
    /// ImportDVWizard
    /// </summary>
    public partial class ImportDVWizard : System.Windows.Window {
        
        public ImportDVWizard() {
            this.InitializeComponent();
        }
    }
}
