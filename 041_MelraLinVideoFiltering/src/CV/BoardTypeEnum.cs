/*
 * Names the two calibration board kinds: ArUco markers and ChArUco boards.
 */
namespace MelraLin.Video.Filtering.CV;

public enum BoardTypeEnum
{
    Aruco,
    Charuco,
}
