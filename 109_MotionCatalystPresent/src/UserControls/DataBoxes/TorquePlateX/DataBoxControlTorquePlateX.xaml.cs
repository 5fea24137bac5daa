using MotionCatalyst.Present.UserControls.DataBoxes.Graph;

namespace MotionCatalyst.Present.UserControls.DataBoxes.TorquePlateX;

/// <summary>
///     Interaction logic for DataBoxControlTorquePlateX.xaml
/// </summary>
public sealed partial class DataBoxControlTorquePlateX
{
    /// <summary>
    ///     Constructor
    /// </summary>
    public DataBoxControlTorquePlateX() => InitializeComponent();
}
