namespace MotionCatalyst.Present.UserControls.Analysis.Bodyweight;

/// <summary>
/// Interaction logic for BodyweightControlFinished.xaml
/// </summary>
public sealed partial class BodyweightControlFinished
{
  public BodyweightControlFinished()
  {
    // Only loads the XAML markup; this view has no code-behind logic.
    InitializeComponent();
  }
}
