/*
 * Describes a marker calibration board as an immutable record. It holds the grid size, the marker
 * length and spacing, the dictionary and the border bit width. It also has four preset boards and
 * a marker count that depends on the board type.
 */
using System;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToLength;
using static Emgu.CV.Aruco.Dictionary;

namespace MelraLin.Video.Filtering.CV;

public sealed record ArucoBoardConfig(
    BoardTypeEnum BoardType,
    int MarkersX,
    int MarkersY,
    Length MarkersLength,
    Length MarkersSeparation,
    PredefinedDictionaryName DictionaryName,
    int MarkerBorderBits
)
{
    public int GetNumberOfMarkers()
    {
        // Aruco counts every grid cell, so Default (5 x 3) gives 15. Integer division halves the
        // Charuco count, so CharucoBig (8 x 5) gives 20 and CharucoSmall (5 x 3) gives 15 / 2 = 7.
        // Any other board type throws.
        return BoardType switch
        {
            BoardTypeEnum.Aruco => MarkersX * MarkersY,
            BoardTypeEnum.Charuco => MarkersX * MarkersY / 2, // Charuco boards have half the number of markers
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    public static readonly ArucoBoardConfig Default = new ArucoBoardConfig(BoardTypeEnum.Aruco, 5, 3, 45.Millimeters(),
        10.Millimeters(), PredefinedDictionaryName.Dict4X4_50, 1);

    public static readonly ArucoBoardConfig Torbetro = new ArucoBoardConfig(BoardTypeEnum.Aruco, 3, 5, 44.Millimeters(),
        10.Millimeters(), PredefinedDictionaryName.Dict6X6_250, 2);

    public static readonly ArucoBoardConfig CharucoSmall = new ArucoBoardConfig(BoardTypeEnum.Charuco, 5, 3,
        39.Millimeters(), 10.Millimeters(), PredefinedDictionaryName.Dict4X4_50, 1);

    public static readonly ArucoBoardConfig CharucoBig = new ArucoBoardConfig(BoardTypeEnum.Charuco, 8, 5,
        32.Millimeters(), 25.Millimeters(), PredefinedDictionaryName.Dict4X4_50, 1);
}
