using MotionCatalyst.Present.UserControls.DataBoxes.Graph;

namespace MotionCatalyst.Present.UserControls.DataBoxes.TorquePlateZ;

/// <summary>
///     Interaction logic for DataBoxControlTorquePlateZ.xaml
/// </summary>
public sealed partial class DataBoxControlTorquePlateZ
{
    /// <summary>
    ///     Constructor
    /// </summary>
    public DataBoxControlTorquePlateZ() => InitializeComponent();
}
