// Stand-in for Xceed.Wpf.Toolkit (commercial WPF control library): a plain text box.
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
  public class WatermarkTextBox : TextBox
  {
  }
}
