namespace MotionCatalyst.Present.UserControls.DataBoxes.TorquePersonZ;

/// <summary>
///     Help screen accompanying <see cref="DataBoxControlTorquePersonZ" />.
/// </summary>
public partial class DataBoxRotationalForceControlHelp
{
    /// <summary>
    ///     Constructor
    /// </summary>
    public DataBoxRotationalForceControlHelp() => InitializeComponent();
}
