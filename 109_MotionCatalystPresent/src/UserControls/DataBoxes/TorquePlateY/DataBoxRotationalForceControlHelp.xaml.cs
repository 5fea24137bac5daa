namespace MotionCatalyst.Present.UserControls.DataBoxes.TorquePlateY;

/// <summary>
///     Help screen accompanying <see cref="DataBoxControlTorquePlateY" />.
/// </summary>
public sealed partial class DataBoxRotationalForceControlHelp
{
    /// <summary>
    ///     Constructor
    /// </summary>
    public DataBoxRotationalForceControlHelp() => InitializeComponent();
}
