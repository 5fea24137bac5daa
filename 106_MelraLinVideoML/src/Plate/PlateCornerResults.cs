/*
 * Positional record combining bounding-box corners, candidate corners, a fraction length and
 * integer extents.
 */
namespace MelraLin.Video.ML.Plate
{
    public sealed record PlateCornerResults(
        BoxCorners BoundingBoxCorners,
        BoxCorners CandidateCorners,
        double FractionLength,

        int MinX,
        int MinY,
        int MaxX,
        int MaxY
        );
}
