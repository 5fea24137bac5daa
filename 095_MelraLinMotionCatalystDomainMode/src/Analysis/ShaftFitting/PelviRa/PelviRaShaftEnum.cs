/*
 * Shaft choices for PelviRa fitting with explicit values 0 to 8. Each Description holds the
 * display text, where a trailing "+" marks the Tipped variant.
 */
using System.ComponentModel;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa
{
    public enum PelviRaShaftEnum
    {
        [Description("White")] White = 0,
        [Description("White+")] WhiteTipped = 1,
        [Description("Yellow")] Yellow = 2,
        [Description("Yellow+")] YellowTipped = 3,
        [Description("Red")] Red = 4,
        [Description("Red+")] RedTipped = 5,
        [Description("Orange")] Orange = 6,
        [Description("Blue")] Blue = 7,
        [Description("Green")] Green = 8,
    }
}
