using System;
using System.Globalization;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.AxioForce.Wrappers;

/// <summary>
/// Records AxioForce data to CSV in the canonical DataEvent format (data_v1/v2).
/// This ensures CSV recordings are compatible with the FakeAxioMelraLinPlate simulator.
/// Records individual sensor values (3 per sensor × 8 sensors = 24 values) when available,
/// otherwise combined Fx, Fy, Fz values.
/// </summary>
public sealed class AxioForceCsvRecorder : IDisposable
{
    /// <summary>
    /// Header matching FakeAxioMelraLinPlate.OnDataV2 expected column order:
    /// time,phase,device_id,phase_name,phase_id,record_id,
    /// front-left-outer-x,front-left-outer-y,front-left-outer-z,
    /// front-left-inner-x,front-left-inner-y,front-left-inner-z,
    /// front-right-outer-x,front-right-outer-y,front-right-outer-z,
    /// front-right-inner-x,front-right-inner-y,front-right-inner-z,
    /// rear-right-outer-x,rear-right-outer-y,rear-right-outer-z,
    /// rear-right-inner-x,rear-right-inner-y,rear-right-inner-z,
    /// rear-left-outer-x,rear-left-outer-y,rear-left-outer-z,
    /// rear-left-inner-x,rear-left-inner-y,rear-left-inner-z
    /// </summary>
    private static readonly string CsvHeader =
        "time,phase,device_id,phase_name,phase_id,record_id," +
        "front-left-outer-x,front-left-outer-y,front-left-outer-z," +
        "front-left-inner-x,front-left-inner-y,front-left-inner-z," +
        "front-right-outer-x,front-right-outer-y,front-right-outer-z," +
        "front-right-inner-x,front-right-inner-y,front-right-inner-z," +
        "rear-right-outer-x,rear-right-outer-y,rear-right-outer-z," +
        "rear-right-inner-x,rear-right-inner-y,rear-right-inner-z," +
        "rear-left-outer-x,rear-left-outer-y,rear-left-outer-z," +
        "rear-left-inner-x,rear-left-inner-y,rear-left-inner-z";

    private readonly StreamWriter _writer;
    private readonly string _phaseName;
    private readonly string _phaseId;
    private int _recordId;
    private bool _headerWritten;
    private bool _isDisposed;

    /// <summary>
    /// Expected number of internal sensor values (8 sensors × 3 axes = 24).
    /// </summary>
    private const int ExpectedSensorValueCount = 24;

    /// <summary>
    /// Creates a new CSV recorder writing to the specified file path.
    /// </summary>
    /// <param name="outputPath">Full path to the output CSV file.</param>
    /// <param name="phaseName">Phase name for the recording (default: "recorded").</param>
    public AxioForceCsvRecorder(string outputPath, string phaseName = "recorded")
    {
        ArgumentNullException.ThrowIfNull(outputPath);

        _phaseName = phaseName;
        // With the default name, for example, the phase id is "recorded.0". A null phase name is
        // not rejected and gives ".0".
        _phaseId = $"{phaseName}.0";
        _recordId = 0;

        // Ensure directory exists
        var directory = Path.GetDirectoryName(outputPath);
        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // The file is truncated if it already exists. The writer is never flushed per row, so rows
        // reach disk only on Flush, Dispose or when the buffer fills.
        _writer = new StreamWriter(outputPath, append: false, encoding: Encoding.UTF8);

        Log.Collect.Info($"AxioForce CSV recorder created: {outputPath}");
    }

    /// <summary>
    /// Gets the number of samples recorded.
    /// </summary>
    public int SamplesRecorded { get; private set; }

    /// <summary>
    /// Records a DataEvent to the CSV file.
    /// </summary>
    /// <param name="dataEvent">The data event to record.</param>
    public void Record(in DataEvent dataEvent)
    {
        // After Dispose, any events that arrive late are dropped silently instead of throwing on
        // the closed writer.
        if (_isDisposed)
        {
            return;
        }

        // Write header on first data
        if (!_headerWritten)
        {
            // The header is written lazily, so a recorder that is disposed without receiving any
            // data leaves an empty file rather than a header-only one.
            _writer.WriteLine(CsvHeader);
            _headerWritten = true;
        }

        // Convert timestamp to microseconds
        // Use current time (Unix epoch) if timestamp is negative
        long timestampMicroseconds = (long)dataEvent.Timestamp.TotalMicroseconds;
        // A negative timestamp is replaced with wall-clock time, but only at millisecond
        // precision, so the last three digits are always zero. For example, 1700000000123 ms
        // becomes 1700000000123000 µs.
        if (timestampMicroseconds < 0)
        {
            timestampMicroseconds = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 1000;
        }

        // Build CSV line - simple format with individual sensor values when available
        var sb = new StringBuilder();
        sb.Append(timestampMicroseconds);
        sb.Append(',');
        // The phase name fills both the phase and phase_name columns. Neither value is quoted or
        // escaped, so a name or device name containing a comma shifts every following column.
        sb.Append(_phaseName);
        sb.Append(',');
        sb.Append(dataEvent.DeviceName);
        sb.Append(',');
        sb.Append(_phaseName);
        sb.Append(',');
        sb.Append(_phaseId);
        sb.Append(',');
        // The record id counts up from 0 in the order Record is called, and it only advances for
        // rows that are written.
        sb.Append(_recordId++);

        // Check if we have raw sensor data from the AxioForce device
        // InternalData contains 24 values: 8 sensors × 3 axes
        if (dataEvent.InternalData is not null && dataEvent.InternalData.Length >= ExpectedSensorValueCount)
        {
            // Write individual sensor values (24 values: 8 sensors × 3 axes each)
            for (int i = 0; i < ExpectedSensorValueCount; i++)
            {
                sb.Append(',');
                // The cast truncates toward zero, so 12.9 is written as 12 and -12.9 as -12. Any
                // values beyond the 24th are ignored.
                sb.Append(((int)dataEvent.InternalData[i]).ToString(CultureInfo.InvariantCulture));
            }
        }
        else if (dataEvent.InternalData is not null && dataEvent.InternalData.Length > 0)
        {
            // Fallback: write available values, pad with zeros
            for (int i = 0; i < ExpectedSensorValueCount; i++)
            {
                // A short InternalData array still fills all 24 columns. For example, 10 values
                // give 10 readings and 14 zeros, so every row keeps the header's column count.
                sb.Append(',');
                if (i < dataEvent.InternalData.Length)
                {
                    sb.Append(((int)dataEvent.InternalData[i]).ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    sb.Append('0');
                }
            }
        }
        else
        {
            // Last resort: write combined Fx, Fy, Fz values in first 3 columns
            sb.Append(',');
            // The combined forces are written into the front-left-outer x, y and z columns. A
            // replay reads them as one sensor's axes, not as totals.
            sb.Append(((int)dataEvent.Values.Fx).ToString(CultureInfo.InvariantCulture));
            sb.Append(',');
            sb.Append(((int)dataEvent.Values.Fy).ToString(CultureInfo.InvariantCulture));
            sb.Append(',');
            sb.Append(((int)dataEvent.Values.Fz).ToString(CultureInfo.InvariantCulture));
            
            // Pad remaining 21 columns with zeros
            for (int i = 3; i < ExpectedSensorValueCount; i++)
            {
                sb.Append(",0");
            }
            
            // This check depends on SamplesRecorded before it is incremented below, so the warning
            // is logged only when the very first row is a fallback row. Later fallback rows are
            // not reported.
            if (SamplesRecorded == 0)
            {
                Log.Collect.Warn("Recording without internal sensor data - CSV may not be simulator-compatible.");
            }
        }

        _writer.WriteLine(sb.ToString());
        SamplesRecorded++;
    }

    /// <summary>
    /// Subscribes to an observable data stream and records all events.
    /// </summary>
    /// <param name="dataStream">Observable stream of DataEvent.</param>
    /// <returns>Disposable subscription that should be disposed to stop recording.</returns>
    public IDisposable RecordFrom(IObservable<DataEvent> dataStream)
    {
        // Each event is handled on whatever thread the source emits on. Record has no locking, so
        // the stream must deliver one event at a time, and no other caller may use Record, Flush
        // or Dispose at the same time.
        var subscription = dataStream.Subscribe(evt => Record(evt));

        // Disposing this subscription stops recording but leaves the file open. The recorder
        // itself must still be disposed to close it.
        return Disposable.Create(() =>
        {
            subscription.Dispose();
            Log.Collect.Info($"Recording stopped. Total samples: {SamplesRecorded}");
        });
    }

    /// <summary>
    /// Flushes the writer to ensure all data is written to disk.
    /// </summary>
    public void Flush()
    {
        if (!_isDisposed)
        {
            _writer.Flush();
        }
    }

    /// <summary>
    /// Disposes the recorder and closes the file.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;
        _writer.Flush();
        _writer.Dispose();

        Log.Collect.Info($"AxioForce CSV recorder closed. Total samples recorded: {SamplesRecorded}");
    }
}
