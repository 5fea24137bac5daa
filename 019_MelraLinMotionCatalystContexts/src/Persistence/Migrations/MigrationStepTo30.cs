/*
 * Repairs the TimeInterval text of Take_PhaseInfo rows. Every row is read first, and its key is
 * filed either with a repaired value or for deletion. The repaired values are then written back as
 * "startTicks:endTicks", and every row of any take with a null or unreadable interval is deleted.
 * TryFixColumn does the parsing.
 */
using System.Globalization;

using JetBrains.Annotations;

using Microsoft.Data.Sqlite;

using MotionCatalyst.Logging;

namespace MelraLin.MotionCatalyst.Contexts.Persistence.Migrations;

[UsedImplicitly]
internal sealed class MigrationStepTo30 : MigrationStepBase
{
    public MigrationStepTo30(NativeDB db) : base(db, 29)
    {
    }

    protected override void MigrationScript()
    {
        var toFix = new Dictionary<Tuple<int, int>, string>();

        // these rows will be removed because they cannot be fixed
        var toDelete = new List<Tuple<int, int>>();

        DB.ExecuteUsingNewCommand("Select TakeID, SwingPhase, TimeInterval FROM Take_PhaseInfo", command =>
        {
            using SqliteDataReader reader = command.ExecuteReader();
            using var monitor = new SubstepProgressMonitor(this, reader.FieldCount);
            while (reader.Read())
            {
                int takeId = reader.GetInt32(reader.GetOrdinal("TakeID"));
                int swingPhase = reader.GetInt32(reader.GetOrdinal("SwingPhase"));
                // A null TimeInterval is treated the same as an unreadable one and sends the row
                // to the delete list.
                string tmp = reader.IsDBNull(reader.GetOrdinal("TimeInterval"))
                    ? null
                    : TryFixColumn(reader.GetString(reader.GetOrdinal("TimeInterval")));
                if (tmp == null) // Can't be fixed!
                    toDelete.Add(Tuple.Create(takeId, swingPhase));
                else
                    toFix[Tuple.Create(takeId, swingPhase)] = tmp;

                monitor.ItemProcessed();
            }
        });

        // Updates run only after the reader is disposed, so nothing is written while the SELECT is
        // open; doubled quotes keep the value a valid literal.
        foreach (KeyValuePair<Tuple<int, int>, string> pair in toFix)
        {
            DB.ExecuteNonQuery(
                $"UPDATE Take_PhaseInfo SET TimeInterval='{pair.Value.Replace("'", "''")}' WHERE TakeID={pair.Key.Item1} AND SwingPhase={pair.Key.Item2}");
        }

        // don't care about phase
        foreach (int takeID in toDelete.Select(a => a.Item1).Distinct())
        {
            DB.ExecuteNonQuery(
                $"DELETE FROM Take_PhaseInfo WHERE TakeID={takeID}");
        }

    }

    /// <summary>
    /// Splits on commas, where a comma may also have been a decimal point. It reads start and end
    /// as milliseconds in invariant culture and converts each to ticks. It returns null for 1 or
    /// over 4 parts, a failed parse, or start after end. "33,334" gives "330000:3340000".
    /// </summary>
    private static string TryFixColumn(string columnValue)
    {
        string[] parts = columnValue.Split(',');
        if (parts.Length == 2)
        {
            // Just TimeStart,TimeEnd
            if (double.TryParse(parts[0], NumberStyles.Number, CultureInfo.InvariantCulture,
                    out double startTime) &&
                double.TryParse(parts[1], NumberStyles.Number, CultureInfo.InvariantCulture, out double endTime) &&
                startTime <= endTime)
            {
                TimeSpan d = TimeSpan.FromMilliseconds(startTime);
                TimeSpan d2 = TimeSpan.FromMilliseconds(endTime);

                return
                    string.Format(CultureInfo.InvariantCulture, "{0}:{1}", d.Ticks, d2.Ticks);
            }
        }
        else if (parts.Length == 3)
        {
            // 33,334,99 | 33,334.99 | 33.334,99 | 33.334.99
            bool isOk = double.TryParse(parts[0], NumberStyles.Number, CultureInfo.InvariantCulture,
                out double startTime);
            // The first reading treats the last two parts as the end's decimal: "500,25,900" gives
            // start 500 and end 25.9.
            bool isOk2 = double.TryParse(parts[1] + "." + parts[2], NumberStyles.Number, CultureInfo.InvariantCulture,
                out double endTime);

            // When that end falls below the start, the decimal belongs to the start instead, so
            // "500,25,900" is reread as 500.25 to 900.
            if (endTime < startTime)
            {
                isOk = double.TryParse(parts[0] + "." + parts[1], NumberStyles.Number, CultureInfo.InvariantCulture,
                    out startTime);
                isOk2 = double.TryParse(parts[2], NumberStyles.Number, CultureInfo.InvariantCulture, out endTime);
            }

            if (isOk && isOk2 && startTime <= endTime)
            {
                TimeSpan d = TimeSpan.FromMilliseconds(startTime);
                TimeSpan d2 = TimeSpan.FromMilliseconds(endTime);

                return
                    string.Format(CultureInfo.InvariantCulture, "{0}:{1}", d.Ticks, d2.Ticks);
            }
        }
        else if (parts.Length == 4)
        {
            // 33,334,99,3 | 33,334.99,3 | 33.334,99,3 | 33.334.99,3
            bool
                isOk = double.TryParse(parts[0] + "." + parts[1], NumberStyles.Number, CultureInfo.InvariantCulture,
                    out double startTime);
            // Four parts are read as two decimals, e.g. "12,5,40,25" gives 12.5 to 40.25.
            bool isOk2 = double.TryParse(parts[2] + "." + parts[3], NumberStyles.Number, CultureInfo.InvariantCulture,
                out double endTime);
            if (isOk && isOk2 && startTime <= endTime)
            {
                TimeSpan d = TimeSpan.FromMilliseconds(startTime);
                TimeSpan d2 = TimeSpan.FromMilliseconds(endTime);

                return
                    string.Format(CultureInfo.InvariantCulture, "{0}:{1}", d.Ticks, d2.Ticks);
            }
        }

        return null;
    }
}
