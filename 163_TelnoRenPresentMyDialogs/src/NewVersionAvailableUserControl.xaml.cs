/*
 * Code-behind for the new-version user control. Its constructor only loads the XAML through
 * InitializeComponent and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelnoRen.Present.MyDialogs
{
    public partial class NewVersionAvailableUserControl
    {
        
        #region Constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public NewVersionAvailableUserControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}
