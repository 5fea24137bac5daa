/*
 * WPF user control code-behind whose constructor just builds the visual content declared in its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;
using TelnoRen.Present.GUI.Wizards;

namespace TelnoRen.Present.GUI.Wizards.Report
{
  public partial class ReportWizardStep2c : UserControl
  {
    #region Public Constructors

    public ReportWizardStep2c()
    {
      // Without this call the control would display none of its markup.
      InitializeComponent();

    }

    #endregion Public Constructors
  }
}
