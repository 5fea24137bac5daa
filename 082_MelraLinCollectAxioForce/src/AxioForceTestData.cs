using System.Reflection;

namespace MelraLin.Collect.AxioForce;

/// <summary>
///     Discovery helpers for installed AxioForce sample data for the AxioForce C++ API.
///     These values provide locations to raw sensor value inputs for playback with the
///     simulator.
/// </summary>
public static class AxioForceTestData
{
    /// <summary>
    /// The executable's folder is searched before the working directory. The result, or the thrown
    /// exception, is cached by Lazy, so a later-created folder is not seen.
    /// </summary>
    private static readonly Lazy<string?> TestDataDir = new(static () =>
    {
        var localPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        if (localPath is not null)
        {
            var localTestData = Path.Combine(localPath, "TestData");
            if (Directory.Exists(localTestData))
            {
                return localTestData;
            }
        }

        var cwdPath = Path.Combine(Environment.CurrentDirectory, "TestData");
        if (Directory.Exists(cwdPath))
        {
            return cwdPath;
        }

        // Each later access to the Lazy value rethrows this same exception.
        throw new DirectoryNotFoundException("Could not find AxioForce TestData directory");
    });

    /// <summary>
    ///     Path to AxioForce test data in the Collect.AxioForce.Tests output.
    /// </summary>
    public static string? DirectoryPath => TestDataDir.Value;

    /// <summary>
    ///     Path to the simulated_sensor_data.csv file.
    /// </summary>
    public static string? SimulatedSensorData =>
        TestDataDir.Value is { } p ? Path.Combine(p, "simulated_sensor_data.csv") : null;

    /// <summary>
    ///     Path to the jump_demo_06_09_2025.csv file which can be used to simulate a jump demo test.
    /// </summary>
    public static string? JumpDemoData =>
        TestDataDir.Value is { } p ? Path.Combine(p, "jump_demo_06_09_2025.csv") : null;

    /// <summary>
    ///     True if the test data directory and required files are available.
    /// </summary>
    public static bool IsAvailable
    {
        // Only the simulated sensor file is required; the jump demo file may be absent.
        get
        {
            try
            {
                return TestDataDir.Value is { } p && Directory.Exists(p) && File.Exists(SimulatedSensorData);
            }
            catch (DirectoryNotFoundException)
            {
                // Absorbs the cached lookup failure so callers get false instead of an exception.
                return false;
            }
        }
    }

    /// <summary>
    ///     The temporary directory where the <c>data</c> folder for the AxioForce SDK is staged.
    /// </summary>
    public static string SdkStoragePath =>
        Path.Combine(Path.GetTempPath(), "AxioForceTestData");

    /// <summary>
    ///     The path where the simulator expects to find the sensor data CSV at runtime.
    /// </summary>
    public static string SdkExpectedSimulatorPath =>
        Path.Combine(SdkStoragePath, "data", "simulated_sensor_data.csv");

    /// <summary>
    ///     Stages the test simulator sensor data to the SDK storage path.
    /// </summary>
    /// <returns><c>true</c> if the file was staged; <c>false</c> if test data is not available.</returns>
    public static bool StageSimulatorCsvForSdk()
    {
        // Without this check, SimulatedSensorData could throw, or name a file that does not exist.
        if (!IsAvailable)
        {
            return false;
        }

        try
        {
            var dataDir = Path.Combine(SdkStoragePath, "data");
            Directory.CreateDirectory(dataDir);
            var targetPath = Path.Combine(dataDir, "simulated_sensor_data.csv");
            // Overwrites any earlier staged copy so each run uses the current sample data.
            File.Copy(SimulatedSensorData!, targetPath, true);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    ///     Stages the test simulator sensor data to the AppData path where the DLL will search
    ///     for it if the custom SDK is used.
    /// </summary>
    /// <returns><c>true</c> if the file was staged; <c>false</c> if test data is not available.</returns>
    public static bool StageSimulatorCsvToAppData()
    {
        if (!IsAvailable)
        {
            return false;
        }

        try
        {
            // This location is per user and is kept apart from the temp staging path. Call both
            // staging methods when it is unclear which SDK will look for the file.
            var appDataDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Axioforce DLL", "data");
            Directory.CreateDirectory(appDataDir);
            var targetPath = Path.Combine(appDataDir, "simulated_sensor_data.csv");
            File.Copy(SimulatedSensorData!, targetPath, true);
            return true;
        }
        catch
        {
            return false;
        }
    }
}
