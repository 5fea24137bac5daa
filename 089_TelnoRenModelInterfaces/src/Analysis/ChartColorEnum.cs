namespace TelnoRen.Model.Interfaces.Analysis;

public enum ChartColorEnum
{
    /// <summary>
    /// None is the first member and means no colour has been assigned.
    /// </summary>
    None,
    Purple,
    FadeGreen,
    Forest,
    LightPink,
    Teal,
    Red,
    Green,
    Yellow,
    Blue,
    LightBlue,
    Mint,
    Pink,
    White,
    Grey,
    Lime,
    Orange,
    Carrot,
    BloodOrange,

    // Colours 110 Entries/ChartStyleHelper assigns per data box.
    BrightPink = 19,
    VividBlue,
    HotCoral,
    MidnightPurple,
    Pumpkin,
    LimeGreen,
    Periwinkle,
    ChartreuseLime,
    Crimson,
    Aqua,
    JadeTeal,
    Amber,
    SkyBlue
}
