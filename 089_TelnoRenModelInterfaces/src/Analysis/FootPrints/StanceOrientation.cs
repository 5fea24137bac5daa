/*
 * Lists three stance orientations: neutral, closed and open.
 */
namespace TelnoRen.Model.Interfaces.Analysis.FootPrints;

public enum StanceOrientation
{
    NEUTRAL,
    CLOSED,
    OPEN

}
