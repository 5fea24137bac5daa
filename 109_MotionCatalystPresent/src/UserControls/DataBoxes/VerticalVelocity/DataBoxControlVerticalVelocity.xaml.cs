using MotionCatalyst.Present.UserControls.DataBoxes.Graph;

namespace MotionCatalyst.Present.UserControls.DataBoxes.VerticalVelocity;

/// <summary>
///     Interaction logic for DataBoxControlVerticalVelocity.xaml
/// </summary>
public sealed partial class DataBoxControlVerticalVelocity
{
    /// <summary>
    ///     Constructor
    /// </summary>
    public DataBoxControlVerticalVelocity() => InitializeComponent();
}
