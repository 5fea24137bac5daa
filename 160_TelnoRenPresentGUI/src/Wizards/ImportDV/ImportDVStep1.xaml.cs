/*
 * Wizard step code-behind whose constructor calls InitializeComponent, which loads the XAML markup
 * and assigns its named elements to fields.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using TelnoRen.Present.Common;

namespace TelnoRen.Present.GUI.Wizards.ImportDV
{
    public partial class ImportDVStep1
    {
        public ImportDVStep1()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
