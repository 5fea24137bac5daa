namespace MotionCatalyst.Present.UserControls.DataBoxes.TorquePlateZ;

/// <summary>
///     Help screen accompanying <see cref="DataBoxControlTorquePlateZ" />.
/// </summary>
public sealed partial class DataBoxRotationalForceControlHelp
{
    /// <summary>
    ///     Constructor
    /// </summary>
    public DataBoxRotationalForceControlHelp() => InitializeComponent();
}
