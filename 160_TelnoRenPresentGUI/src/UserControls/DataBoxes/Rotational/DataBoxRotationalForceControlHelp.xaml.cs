/*
 * WPF user control code-behind that adds no logic beyond building its XAML-declared content.
 */
using System.Windows.Controls;
namespace TelnoRen.Present.GUI.UserControls.DataBoxes.Rotational
{
  public partial class DataBoxRotationalForceControlHelp : UserControl
  {
    #region Public Constructors

    public DataBoxRotationalForceControlHelp()
    {
      // Without this call the control would display none of its markup.
      InitializeComponent();
    }

    #endregion Public Constructors
  }
}
