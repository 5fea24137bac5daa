namespace MotionCatalyst.Present.UserControls.Analysis.Bodyweight;

/// <summary>
/// Interaction logic for BodyweightControl.xaml
/// </summary>
public sealed partial class BodyweightControl
{
  public BodyweightControl()
  {
    // Only loads the XAML markup; this view has no code-behind logic.
    InitializeComponent();
  }
}
