using MotionCatalyst.Present.UserControls.DataBoxes.Graph;

namespace MotionCatalyst.Present.UserControls.DataBoxes.VerticalForceByPressure;

/// <summary>
///     Interaction logic for DataBoxControlVerticalForceByPressure.xaml
/// </summary>
public sealed partial class DataBoxVerticalForceByPressure
{
    /// <summary>
    ///     Constructor
    /// </summary>
    public DataBoxVerticalForceByPressure() => InitializeComponent();
}
