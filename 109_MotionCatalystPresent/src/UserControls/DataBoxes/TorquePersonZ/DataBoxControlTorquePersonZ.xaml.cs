using MotionCatalyst.Present.UserControls.DataBoxes.Graph;

namespace MotionCatalyst.Present.UserControls.DataBoxes.TorquePersonZ;

/// <summary>
///     Interaction logic for DataBoxControlTorquePersonZ.xaml
/// </summary>
public sealed partial class DataBoxControlTorquePersonZ
{
    /// <summary>
    ///     Constructor
    /// </summary>
    public DataBoxControlTorquePersonZ() => InitializeComponent();
}
