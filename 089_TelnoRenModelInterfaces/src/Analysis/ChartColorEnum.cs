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

    // Series colours 071 DataBoxes/GraphColorBrushes maps to fill/stroke brushes, and the colour
    // 021 GraphParamsExtensions gives the combined (scale-only, not drawn) series.
    Blue2 = 32,
    Teal2,
    Magenta,
    Green2,
    Green3,
    LightGrey,
    Green4,
    Orange2,
    Red2,
    Color03_MainSeries,

    // Names 110 Entries/ChartStyleHelper gives the same series colours (aliases of the
    // GraphColorBrushes names, matched by colour), so the brushes find them.
    BrightPink = Magenta,
    VividBlue = Blue2,
    HotCoral = Orange2,
    MidnightPurple = Purple,
    Pumpkin = Orange,
    LimeGreen = Green2,
    Periwinkle = Pink,
    ChartreuseLime = Green4,
    Crimson = Red,
    Aqua = Teal2,
    JadeTeal = Teal,
    Amber = Yellow,
    SkyBlue = Blue,
}
