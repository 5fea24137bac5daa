namespace MotionCatalyst.Present.UserControls.Analysis.Bodyweight;

/// <summary>
/// Interaction logic for BodyweightControlInProgress.xaml
/// </summary>
public sealed partial class BodyweightControlInProgress
{
  public BodyweightControlInProgress()
  {
    // Only loads the XAML markup; this view has no code-behind logic.
    InitializeComponent();
  }
}
