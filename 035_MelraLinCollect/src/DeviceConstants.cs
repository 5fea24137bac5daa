/*
 * Holds device-wide constants, here the file extension for SensorEdge calibration files.
 */
namespace MelraLin.Collect;

public static class DeviceConstants
{
    public const string SensorEdgeCalibrationFileExtension = ".mxd";
}
