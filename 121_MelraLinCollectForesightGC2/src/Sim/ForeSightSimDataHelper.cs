using static MelraLin.Collect.ForesightGC2.Sim.Receiver;
using MotionCatalyst.Logging;
using System.Globalization;

namespace MelraLin.Collect.ForesightGC2.Sim;

/// <summary>
/// Helper class to read GCQuad simulator output files - LastShot.CSV
/// </summary>
public sealed class ForeSightSimDataHelper
{
    /// <summary>
    /// Fixed en-us culture so '.' is always the decimal separator and ',' the group separator,
    /// whatever the machine locale; fields are already split on ',' so group separators never reach
    /// the parser.
    /// </summary>
    private readonly CultureInfo _cultureInfo = new ("en-us");

    /// <summary>
    /// Attempts to read and parse the last simulator shot data from a CSV file.
    /// </summary>
    /// <param name="lastShotCsvFile">The CSV file containing the last simulator shot data. Must not be null.</param>
    /// <param name="version">The version of the data format to parse (0 or 1, or 2)</param>
    /// <param name="simShotData">When this method returns, contains the parsed simulator shot data if successful; otherwise, the default value.</param>
    /// <returns>true if the simulator shot data was successfully parsed; otherwise, false.</returns>
    public bool TryReadLastSimulatorFileShotData(
        FileInfo lastShotCsvFile,
        int version,
        out SimulatorShotFileData simShotData)
    {
        // Any exception below is caught, so callers only ever see false plus a default result,
        // never a throw.
        try
        {
            simShotData = new SimulatorShotFileData();
            // Null here means every read attempt failed; the cause is already logged inside
            // TryReadLines.
            var fileLines = TryReadLines(lastShotCsvFile);

            if (fileLines == null)
            {
                return false;
            }

            // The first line is treated as a header, so only the second line is parsed; any
            // further rows are ignored.
            var secondLine = fileLines
                .Skip(1)
                .FirstOrDefault();

            // A file with only a header, or a blank second line, counts as "no shot" rather than
            // an error.
            if (string.IsNullOrWhiteSpace(secondLine))
            {
                Log.Collect.Warn("No data rows found.");
                return false;
            }

            var splitData = secondLine.Split(',');

            // string.Split never returns an empty array, so this guard never fires; short rows
            // instead fail on indexing inside the parsers.
            if (splitData.Length == 0)
            {
                return false;
            }

            // Process rest of Data
            // From the manual:
            // Data Format : (Carry is in yards)
            // Prior to June 2016,
            // Shot ID, Carry*10, Height*10, Roll *10, Total *10, Max Height Ball *10, Max Height Club *10, Start Time, 
            // Ball Speed * 10, Max Ball Speed * 10, Launch Angle * 10, Side Angle * 10, Spin, End Of Line

            if (version == 0)
            {
                // Only version 0 selects this layout; every other value, including 1, 2 or a
                // negative number, goes to ParseV2Data.
                var v1Parsed = this.ParseV1Data(splitData, out var wasSuccess);

                if (wasSuccess) 
                {
                    simShotData = v1Parsed;
                    return true;
                }

                return false;
            }

            // If NOT version 0 (v1), that means it was version 2.

            // After June 2016,
            // Shot ID, Total * 10, Carry * 10, Roll * 10, Max Height Ball * 10, Max Height Club * 10, Start Time,
            // Ball Speed * 10, Max Ball Speed * 10, Launch Angle * 10, Side Angle * 10, Spin, Start Contact, 
            // Back Spin, Side Spin, x,y,z,az,el,sp, End Of Line

            var v2Parsed = this.ParseV2Data(splitData, out var v2WasSuccess);
            
            // Both parsers report success whenever enough columns exist, even if individual fields
            // failed to parse and were left at zero.
            if (v2WasSuccess)
            {
                simShotData = v2Parsed;
                return true;
            }

            return false;
        }
        catch (Exception ex)
        {
            simShotData = new SimulatorShotFileData();
            // The exception object carries the detail; the message text alone says little.
            Log.Collect.Warn(ex, $"failed)");
            return false;
        }
    }

    /// <summary>
    /// Each TryParse result is ignored, so a non-numeric field quietly becomes 0 instead of failing
    /// the row.
    /// </summary>
    private SimulatorShotFileData ParseV1Data(string[] splitData, out bool success)
    {
        var localIndex = 0;

        try
        {
            // Columns are read strictly by position, so reordering these calls changes which
            // column fills which field.
            int.TryParse(
                splitData[localIndex],
                NumberStyles.Number,
                _cultureInfo,
                out var shotId);

            double.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo,
                out var totalAggregateDistance);

            double.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo,
                out var launchAngleDegrees);

            // The start time column is parsed as a plain number with the culture's date format
            // provider; a formatted date string will not parse and leaves 0.
            double.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo.DateTimeFormat,
                out var shotTime);

            double.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo,
                out var ballSpeedMph);

            double.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo,
                out var totalCarryDistance);

            double.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo,
                out var maxBallSpeedMph);

            double.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo,
                out var totalRollDistance);

            double.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo,
                out var launchAzimuthDegrees);

            double.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo,
                out var spinRpm);

            double.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo,
                out var totalHangTime);

            double.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo,
                out var maxHeightBall);

            // The last read takes index 12, so the row needs at least 13 columns; fewer throw and
            // are caught below.
            double.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo,
                out var maxHeightClub);

            // Reached only when every index was in range; value parse failures do not clear this
            // flag.
            success = true;

            Log.Collect.Debug("Parsed LastShot.csv with shot ID: " + shotId);

            var wat = new SimulatorShotFileData(
                id: shotId,
                ballSpeedMph: ballSpeedMph,
                maxBallSpeedMph: maxBallSpeedMph,
                launchAngleDegrees: launchAngleDegrees,
                spinRpm: spinRpm,
                totalAggregateDistance: totalAggregateDistance,
                launchAzimuthDegrees: launchAzimuthDegrees,
                shotTime: shotTime,
                maxHeightBall: maxHeightBall,
                maxHeightClub: maxHeightClub,
                totalCarryDistance: totalCarryDistance,
                totalRollDistance: totalRollDistance,
                totalHangTime: totalHangTime,
                backSpinRpm: null,
                sideSpinRpm: null,
                xPositionMm: null,
                yPositionMm: null,
                zPositionMm: null,
                azimuthXDeg: null,
                elevationYDeg: null,
                maxAggregateSpeedMph: null);

            return wat;
        }
        catch (Exception ex)
        {
            // Normally reached through IndexOutOfRangeException when the row has fewer columns
            // than expected.
            Log.Collect.Error(
                ex,
                $"ParseV1Data(): Unable to parse data");

            success = false;
            // default for a class is null, so the caller must check success before using the
            // result.
            return default;
        }
    }

    private SimulatorShotFileData ParseV2Data(string[] splitData, out bool success)
    {
        // Starts at column 1, not 0, so the shot ID comes from the second column of the row.
        var localIndex = 1;

        try
        {
            int.TryParse(
                splitData[localIndex],
                NumberStyles.Number,
                _cultureInfo,
                out var shotId);

            // Jumps two columns, from 1 to 3, so column 2 is never read.
            double.TryParse(
                splitData[localIndex += 2], // skip total (itp.)
                NumberStyles.Number,
                _cultureInfo,
                out var totalAggregateDistance);

            double.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo,
                out var launchAngleDegrees);

            double.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo.DateTimeFormat,
                out var shotTime);

            double.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo,
                out var ballSpeedMph);

            double.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo,
                out var totalCarryDistance);

            double.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo,
                out var maxBallSpeedMph);

            double.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo,
                out var totalRollDistance);

            double.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo,
                out var launchAzimuthDegrees);

            double.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo,
                out var spinRpm);

            double.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo,
                out var totalHangTime);

            double.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo,
                out var maxHeightBall);

            // Every column up to here is mandatory; a missing one throws and the whole row fails.
            double.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo,
                out var maxHeightClub);

            // The trailing columns become null instead of 0 when the text is not numeric, so
            // unmeasured values stay distinguishable from a real zero.
            var backSpinOrNull = NullableDouble.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo);

            var sideSpinOrNull = NullableDouble.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo);

            var xPositionOrNull = NullableDouble.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo);

            var yPositionOrNull = NullableDouble.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo);

            var zPositionOrNull = NullableDouble.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo);

            var azimuthXDegOrNull = NullableDouble.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo);

            var elevationYDegOrNull = NullableDouble.TryParse(
                splitData[localIndex += 1],
                NumberStyles.Number,
                _cultureInfo);

            // The last read reuses the previous index, so column 21 feeds both elevation and max
            // aggregate speed; the row needs at least 22 columns, as the current file has.
            var maxAggregateSpeedMphOrNull = NullableDouble.TryParse(
                splitData[localIndex],
                NumberStyles.Number,
                _cultureInfo);

            success = true;

            Log.Collect.Debug("Parsed LastShot.csv with shot ID: " + shotId);

            var foobahs = new SimulatorShotFileData(
                id: shotId,
                ballSpeedMph: ballSpeedMph,
                maxBallSpeedMph: maxBallSpeedMph,
                launchAngleDegrees: launchAngleDegrees,
                spinRpm: spinRpm,
                totalAggregateDistance: totalAggregateDistance,
                launchAzimuthDegrees: launchAzimuthDegrees,
                shotTime: shotTime,
                maxHeightBall: maxHeightBall,
                maxHeightClub: maxHeightClub,
                totalCarryDistance: totalCarryDistance,
                totalRollDistance: totalRollDistance,
                totalHangTime: totalHangTime,
                backSpinRpm: backSpinOrNull,
                sideSpinRpm: sideSpinOrNull,
                xPositionMm: xPositionOrNull,
                yPositionMm: yPositionOrNull,
                zPositionMm: zPositionOrNull,
                azimuthXDeg: azimuthXDegOrNull,
                elevationYDeg: elevationYDegOrNull,
                maxAggregateSpeedMph: maxAggregateSpeedMphOrNull);

            return foobahs;
        }
        catch (Exception ex)
        {
            Log.Collect.Error(
                ex,
                $"ParseV2Data(): Unable to parse data");

            success = false;
            return default;
        }
    }

    /// <summary>
    /// Tries to read all lines from the specified file, retrying up to the given number of attempts if an error occurs.
    /// </summary>
    /// <remarks>If all attempts fail, the method returns null and logs the exception. Note that it may block
    /// the calling thread during retries due to the delay between attempts.</remarks>
    /// <param name="file">The file to read. Must not be null and must reference a valid file on disk.</param>
    /// <param name="attempts">The maximum number of attempts to read the file. Must be greater than zero. The default is 3.</param>
    /// <param name="millisecondsBetweenEachAttempt">The delay, in milliseconds, to wait between each read attempt. The default is 200 milliseconds.</param>
    /// <returns>A list of strings containing the lines read from the file, or null if the file could not be read after all
    /// attempts.</returns>
    /// <exception cref="ArgumentException">Thrown when attempts is less than or equal to zero.</exception>
    private List<string>? TryReadLines(FileInfo file, int attempts = 3, int millisecondsBetweenEachAttempt = 200)
    {
        // Guard so the loop always runs at least once and the exception passed to the log is never
        // null.
        if (attempts <= 0)
        {
            throw new ArgumentException("Must be greater than zero.", nameof(attempts));
        }

        Exception? exception = null;

        for (var i = 0; i < attempts; ++i)
        {
            try
            {
                // ToList forces the whole file to be read inside the try, so a lock or IO error
                // during enumeration is retried too.
                return File.ReadLines(file.FullName).ToList(); // Attempt to read the file
            }
            catch (Exception ex)
            {
                // We failed. Save the exception so that we can log it later.
                exception = ex;
                // Also sleeps after the final failed attempt, so three failures cost about 600 ms
                // before null is returned.
                Thread.Sleep(millisecondsBetweenEachAttempt); // Delay the next attempt
            }
        }

        // If we reached here, all attempts failed :-(
        // Just log and return null.
        Log.Collect.Warn(exception, $"Failed to read lines from {file.FullName} after {attempts} attempts.");
        return null;
    }

    private static class NullableDouble
    {
        /// <summary>
        /// Unlike double.TryParse, failure gives null rather than 0, so an empty column maps to "no
        /// value".
        /// </summary>
        public static double? TryParse(string input, NumberStyles numberStyle, CultureInfo cultureInfo)
        {
            if (!double.TryParse(input, numberStyle, cultureInfo, out var value))
            {
                return null;
            }

            return value;
        }
    }
}
