/*
 * WPF user control code-behind whose sole work is loading its XAML markup at construction.
 */
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.DebugView
{
  public partial class ProfileView : UserControl
  {
    #region Public Methods

    public ProfileView()
    {
      this.InitializeComponent();
    }

    #endregion Public Methods
  }
}
