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
    SkyBlue,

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
    Color03_MainSeries
}
