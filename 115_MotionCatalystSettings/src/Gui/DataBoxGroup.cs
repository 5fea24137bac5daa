using MelraLin.MotionCatalyst.DomainModel.Text;

namespace MotionCatalyst.Settings.Gui;

public enum DataBoxGroup
{
    /// <summary>
    /// The StringValue text is the display label. Its use depends on the StringValue attribute.
    /// </summary>
    [StringValue("Force")]
    Force,
    [StringValue("Center of Pressure")]
    CoP,
    [StringValue("Torque")]
    Torque,
    [StringValue("Other")]
    Other,
}
