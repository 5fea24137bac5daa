using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MelraLin.Video.Core;

/// <summary>
/// Camera model to sensor type mapping for supported cameras.
/// Enables sensor-specific color correction matrices and processing parameters.
/// </summary>
public static class CameraSensorDatabase
{
    /// <summary>
    /// Keys are matched case-insensitively. GetSensorType also uses them for substring search, so a
    /// short key such as "Fox" or "Ruby" can claim any longer name that contains it.
    /// </summary>
    private static readonly Dictionary<string, SensorType> CameraModelToSensor = new(StringComparer.OrdinalIgnoreCase)
    {
        // Lynx models (IMX287NQT)
        ["Lynx"] = SensorType.IMX287,
        ["MV-CA004-10"] = SensorType.IMX287,

        // Fox models (IMX273)
        ["Fox"] = SensorType.IMX273,
        ["MV-CA016-10"] = SensorType.IMX273,

        // Blackfly models
        ["BFLY-PGE-03S3C"] = SensorType.ICX414,    // Sony ICX414 1/3"
        ["BFLY-U3-03S3C"] = SensorType.ICX414,     // Sony ICX414 1/3"
        ["BFLY-PGE-23S6C"] = SensorType.IMX249,    // Sony IMX249 1/1.2"
        ["BFLY-U3-23S6C"] = SensorType.IMX249,     // Sony IMX249 1/1.2"

        // Blackfly S models
        ["BFS-U3-04S2C"] = SensorType.IMX287,      // Sony IMX287 1/2.8"
        ["BFS-PGE-04S2C"] = SensorType.IMX287,     // Sony IMX287 1/2.8"
        ["BFS-U3-13Y3C"] = SensorType.PYTHON1300,  // CMOSIS Python 1300 1/2"
        ["BFS-PGE-13Y3C"] = SensorType.PYTHON1300, // CMOSIS Python 1300 1/2"
        ["BFS-U3-16S2C"] = SensorType.IMX273,      // Sony IMX273 1/2.9"
        ["BFS-PGE-16S2C"] = SensorType.IMX273,     // Sony IMX273 1/2.9"

        // Camera Master models
        ["CM3-U3-13Y3C"] = SensorType.PYTHON1300,  // CMOSIS Python 1300 1/2"

        // Ace models
        ["GS3-U3-23S6C"] = SensorType.IMX174,      // Sony IMX174 1/1.2"
        ["GS3-PGE-23S6C"] = SensorType.IMX174,     // Sony IMX174 1/1.2"

        // Mako models
        ["Mako G-030C"] = SensorType.CMV300,       // CMOSIS CMV300 1/1"

        // Other models
        ["Manta G-033"] = SensorType.ICX414,       // Sony ICX414
        ["Manta G-034"] = SensorType.ICX424,       // Sony ICX424
        ["Manta G-046"] = SensorType.ICX415,       // Sony ICX415
        ["Prosilica GC650"] = SensorType.ICX424,   // Sony ICX424
        ["Prosilica GE680"] = SensorType.ICX424,   // Sony ICX424

        // PixeLINK
        ["UI-1220LE-C"] = SensorType.MT9V032,      // Aptina MT9V032 1/3"
        ["UI1220LE-C"] = SensorType.MT9V032,       // Alternative naming
        ["UI122xLE-C"] = SensorType.MT9V032,       // Alternative naming
        ["UI-3220CP-C"] = SensorType.MT9V032,      // Aptina MT9V032
        ["UI3220CP-C"] = SensorType.MT9V032,       // Alternative naming
        ["UI322xCP-C"] = SensorType.MT9V032,       // Alternative naming
        ["UI-3240LE-C"] = SensorType.EV76C560,     // e2v EV76C560 1/3"
        ["UI-3240LE"] = SensorType.EV76C560,       // Alternative naming
        ["UI3240LE-C"] = SensorType.EV76C560,      // Alternative naming
        ["UI324xLE-C"] = SensorType.EV76C560,      // Alternative naming
        ["UI-3240CP-C"] = SensorType.EV76C661,     // e2v EV76C661 1/3"
        ["UI-3240CP"] = SensorType.EV76C661,       // Alternative naming
        ["UI3240CP-C"] = SensorType.EV76C661,      // Alternative naming
        ["UI324xCP-C"] = SensorType.EV76C661,      // Alternative naming
        ["UI-3060CP-C"] = SensorType.IMX174,       // Sony IMX174 1/1.2"
        ["UI3060CP-C"] = SensorType.IMX174,        // Alternative naming
        ["UI306xCP-C"] = SensorType.IMX174,        // Alternative naming

        // ECO models
        ["eco414"] = SensorType.ICX414,
        ["eco415"] = SensorType.ICX415,
        ["eco424"] = SensorType.ICX424,

        // Ruby models
        ["Ruby"] = SensorType.EV76C560,
    };

    public enum SensorType
    {
        Unknown,
        ICX414,      // Sony ICX414
        ICX415,      // Sony ICX415
        ICX424,      // Sony ICX424
        IMX174,      // Sony IMX174
        IMX249,      // Sony IMX249
        IMX273,      // Sony IMX273
        IMX287,      // Sony IMX287
        MT9V032,     // Aptina MT9V032
        PYTHON1300,  // CMOSIS Python 1300
        EV76C560,    // e2v EV76C560
        EV76C661,    // e2v EV76C661
        CMV300,      // CMOSIS CMV300
    }

    /// <summary>
    /// Gets the sensor type for a given camera model.
    /// </summary>
    /// <param name="cameraModelName">The camera model name (e.g., "acA640-120uc", "MV-CA004-10")</param>
    /// <returns>The sensor type enum value</returns>
    public static SensorType GetSensorType(string cameraModelName)
    {
        // Null, empty or whitespace names go straight to Unknown rather than through the substring
        // search.
        if (string.IsNullOrWhiteSpace(cameraModelName))
            return SensorType.Unknown;

        // Exact match
        if (CameraModelToSensor.TryGetValue(cameraModelName, out var sensor))
            return sensor;

        // Partial match (camera model contains known model name)
        var match = CameraModelToSensor.FirstOrDefault(kvp =>
            cameraModelName.Contains(kvp.Key, StringComparison.OrdinalIgnoreCase));

        // A default KeyValuePair has a null Key, which tells "no match" apart from a real entry.
        return match.Key != null ? match.Value : SensorType.Unknown;
    }

    /// <summary>
    /// Checks if a camera model is in the database.
    /// </summary>
    public static bool IsKnownCamera(string cameraModelName)
    {
        // Unknown also covers names that only matched an entry mapped to Unknown, though no entry
        // here maps to it.
        return GetSensorType(cameraModelName) != SensorType.Unknown;
    }

    /// <summary>
    /// Gets all camera models in the database.
    /// </summary>
    public static IEnumerable<string> GetAllCameraModels()
    {
        // This is a live view of the dictionary keys, in insertion order.
        return CameraModelToSensor.Keys;
    }

    /// <summary>
    /// Gets the color correction matrix for a specific sensor type.
    /// These matrices are sensor-specific and properly account for filter characteristics.
    /// </summary>
    public static float[] GetCcmMatrixFromSensorType(SensorType sensorType)
    {
        switch (sensorType)
        {
            case SensorType.PYTHON1300:
                return new float[]
                {
                    1.3402f, -0.1827f, -0.1576f,
                    -0.4503f, 1.6051f, -0.1548f,
                    -0.1666f, -0.6208f, 1.7874f
                };

            case SensorType.IMX174:
                return new float[]
                {
                     1.5387f, -0.3855f, -0.1533f,
                    -0.5305f,  1.7240f, -0.1935f,
                     0.0910f, -0.7691f,  1.6781f
                };

            case SensorType.IMX273:
                return new float[]
                {
                 1.0944f,  0.1277f, -0.2221f,
                -0.4970f,  1.6821f, -0.1852f,
                 0.0560f, -0.7005f,  1.6445f
                };

            case SensorType.IMX287:
                return new float[]
                {
                 1.3033f, -0.1640f, -0.1393f,
                -0.6549f,  1.7443f, -0.0894f,
                 0.0534f, -0.7280f,  1.6746f
                };

            case SensorType.ICX414:
                return new float[]
                {
                     1.65f, -0.50f, -0.15f,
                    -0.32f,  1.72f, -0.40f,
                     0.03f, -0.69f,  1.66f
                };

            case SensorType.ICX415:
                return new float[]
                {
                     1.63f, -0.48f, -0.15f,
                    -0.30f,  1.70f, -0.40f,
                     0.02f, -0.67f,  1.65f
                };

            case SensorType.ICX424:
                return new float[]
                {
                     1.64f, -0.49f, -0.15f,
                    -0.31f,  1.71f, -0.40f,
                     0.03f, -0.68f,  1.65f
                };

            case SensorType.IMX249:
                return new float[]
                {
                     1.68f, -0.48f, -0.20f,
                    -0.32f,  1.72f, -0.40f,
                     0.03f, -0.70f,  1.67f
                };

            case SensorType.EV76C560:
                return new float[]
                {
                    1.48f, -0.35f, -0.13f,
                    -0.41f,  1.57f, -0.16f,
                     0.02f, -0.42f,  1.40f
                };

            case SensorType.EV76C661:
                return new float[]
                {
                     1.50f, -0.37f, -0.13f,
                    -0.43f,  1.59f, -0.16f,
                     0.02f, -0.44f,  1.42f
                };

            case SensorType.MT9V032:
                return new float[]
                {
                     1.62f, -0.45f, -0.17f,
                    -0.30f,  1.68f, -0.38f,
                     0.05f, -0.60f,  1.55f
                };

            case SensorType.CMV300:
                return new float[]
                {
                    1.806f, -0.5727f, -0.2333f,
                    -0.4515f, 1.5572f, -0.1057f,
                    -0.1505f, -1.8464f, 2.9969f
                };

            // Unknown and any unlisted sensor get the identity matrix, so colours pass through
            // unchanged.
            default:
                // Identity matrix (no correction) for unknown sensors
                return new float[]
                {
                    1.0f, 0.0f, 0.0f,
                    0.0f, 1.0f, 0.0f,
                    0.0f, 0.0f, 1.0f
                };
        }
    }

    /// <summary>
    /// Extracts camera model from filename based on known model patterns.
    /// </summary>
    public static string ExtractCameraModelFromFilename(string filename)
    {
        // Blank input returns null, not an empty string.
        if (string.IsNullOrWhiteSpace(filename))
            return null;

        var nameWithoutExt = Path.GetFileNameWithoutExtension(filename);

        // Treat underscores as spaces
        nameWithoutExt = nameWithoutExt.Replace('_', ' ');

        // Try to match known camera models
        string bestMatch = null;
        // Longer keys are tried first so that "BFS-U3-16S2C" wins over a shorter key that is
        // contained in it. The match is case-insensitive.
        foreach (var model in GetAllCameraModels().OrderByDescending(m => m.Length))
        {
            if (nameWithoutExt.Contains(model, StringComparison.OrdinalIgnoreCase))
            {
                bestMatch = model;
                break;
            }
        }

        return bestMatch;
    }
}
