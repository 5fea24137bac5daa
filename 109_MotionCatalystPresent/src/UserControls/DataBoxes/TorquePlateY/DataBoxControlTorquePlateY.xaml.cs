using MotionCatalyst.Present.UserControls.DataBoxes.Graph;

namespace MotionCatalyst.Present.UserControls.DataBoxes.TorquePlateY;

/// <summary>
///     Interaction logic for DataBoxControlTorquePlateY.xaml
/// </summary>
public sealed partial class DataBoxControlTorquePlateY
{
    /// <summary>
    ///     Constructor
    /// </summary>
    public DataBoxControlTorquePlateY() => InitializeComponent();
}
