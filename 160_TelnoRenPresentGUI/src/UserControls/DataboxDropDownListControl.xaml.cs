/*
 * Builds the drop-down control by loading its markup-defined button and list box.
 */
namespace TelnoRen.Present.GUI.UserControls
{
    public partial class DataboxDropDownListControl
    {
        public DataboxDropDownListControl()
        {
            InitializeComponent();
        }
    }
}
