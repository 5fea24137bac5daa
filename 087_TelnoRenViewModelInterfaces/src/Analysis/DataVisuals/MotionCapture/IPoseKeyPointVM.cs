namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

/// <summary>
///     PoseKeyPoint mostly convenient or Debug Purpose
/// </summary>
public interface IPoseKeyPointVM
{
    /// <summary>
    ///     Key point name
    /// </summary>
    public string Name { get; }

    /// <summary>
    ///     Point coordinates(x,y) in an image its the PoseKeypoint is being proceessed.
    /// </summary>
    public System.Windows.Point Point { get; }

    /// <summary>
    ///     Confidence value of the joint. Value will be 0.0 until the SDK has loaded the joint confidence threshold for more
    ///     details please make sure that you call Initialise first.
    /// </summary>
    public float Score { get; }
}
