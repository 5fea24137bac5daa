/*
 * Code-behind that only loads the control's XAML-defined content when constructed.
 */
using System.Windows;

namespace MotionCatalyst.Present.StudentWindow;

public sealed partial class FeedbackScreenControl
{
  public FeedbackScreenControl()
  {
    this.InitializeComponent();
  }
}
