/*
 * Collects timestamps in memory and writes them as one comma-separated line to a named file in the
 * shared documents folder.
 */
namespace MelraLin.Video.Common;

/// <summary>Utility class to dump timestamps.</summary>
public sealed class TimestampDumper<TTimestamp> where TTimestamp : struct
{
  public TimestampDumper(int maxTimestampsToRecord, string fileName, Func<TTimestamp, string> formatter)
  {
    _fileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
    _formatter = formatter ?? throw new ArgumentNullException(nameof(formatter));
    // The maximum only sets the list's starting capacity; Add keeps growing past it.
    _timestamps = new List<TTimestamp>(maxTimestampsToRecord);
  }

  public void Add(TTimestamp timestamp)
  {
    _timestamps.Add(timestamp);
  }

  /// <summary>
  /// Empties the list before writing, and File.WriteAllText replaces any earlier file of that name.
  /// </summary>
  public void Dump()
  {
    var timestampsText = string.Join(",", _timestamps.Select(_formatter));
    _timestamps.Clear();

    File.WriteAllText(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
        _fileName), timestampsText);
  }

  readonly string _fileName;
  readonly Func<TTimestamp, string> _formatter;
  readonly List<TTimestamp> _timestamps;

  public int Count => _timestamps.Count;
  public int Capacity => _timestamps.Capacity;
}
