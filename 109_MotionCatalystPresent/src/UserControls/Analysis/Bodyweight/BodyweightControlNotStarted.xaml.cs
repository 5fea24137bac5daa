namespace MotionCatalyst.Present.UserControls.Analysis.Bodyweight;

/// <summary>
/// Interaction logic for BodyweightControlNotStarted.xaml
/// </summary>
public sealed partial class BodyweightControlNotStarted
{
  public BodyweightControlNotStarted()
  {
    // Only loads the XAML markup; this view has no code-behind logic.
    InitializeComponent();
  }
}
