/*
 * WPF user control code-behind whose constructor only builds the content declared in its XAML.
 */
using System.Windows.Controls;

namespace TelnoRen.Present.GUI
{
  public partial class CameraSettingInteger : UserControl
  {
    #region Public Methods

    public CameraSettingInteger()
    {
      this.InitializeComponent();
    }

    #endregion Public Methods
  }
}
