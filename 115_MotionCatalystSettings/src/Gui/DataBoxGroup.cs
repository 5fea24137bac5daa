/*
 * Data box groups, each linked through a StringValue attribute to a readable label such as "Center
 * of Pressure" for CoP.
 */
using MelraLin.MotionCatalyst.DomainModel.Text;

namespace MotionCatalyst.Settings.Gui;

public enum DataBoxGroup
{
    [StringValue("Force")]
    Force,
    [StringValue("Center of Pressure")]
    CoP,
    [StringValue("Torque")]
    Torque,
    [StringValue("Other")]
    Other,
    [StringValue("All Graphs")]
    AllGraphs,
    [StringValue("Balance")]
    Balance,
    [StringValue("Ball Acceleration")]
    BallAccel,
    [StringValue("Calculations")]
    Calculations,
    [StringValue("Nm Data")]
    NmData,
    [StringValue("Pressure")]
    Pressure,
    [StringValue("Stance")]
    Stance,
    [StringValue("User")]
    User,
}
