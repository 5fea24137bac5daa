namespace MotionCatalyst.Present.UserControls.DataBoxes.TorquePlateX;

/// <summary>
///     Help screen accompanying <see cref="DataBoxControlTorquePlateX" />.
/// </summary>
public sealed partial class DataBoxRotationalForceControlHelp
{
    /// <summary>
    ///     Constructor
    /// </summary>
    public DataBoxRotationalForceControlHelp() => InitializeComponent();
}
