/*
 * Holds a frame filter that lowers each pixel by a logarithm of how long that pixel has stayed
 * above its own threshold, along with small helpers used around it. The helpers are a value/unit
 * pair, a Unicode base64 stream serializer, a name/value carrier, two elapsed-time handlers (one
 * on Stopwatch, one on winmm timeGetTime), a version attribute, and an XML serializer that embeds
 * a BinaryFormatter payload as BinHex. For the filter, Configure must run before Process or
 * ProcessAt. It sizes the per-pixel timestamp and threshold arrays from the region size and sets
 * the flag that ProcessAt checks. Persisted state is only sensitivity and decay rate, stored under
 * "timeConstant" and "slope".
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using ZalreTro;

internal sealed class Measurement
{
    public double Value;
    public BrisaVoDataUnits Units;

    public Measurement(double value, BrisaVoDataUnits units)
    {
        this.Value = value;
        this.Units = units;
    }
}

internal sealed class UnicodeTextSerializer : StreamHolder
{
    internal UnicodeTextSerializer(Stream output) : base(output)
    {
    }

    /// <summary>
    /// The as-cast turns any non-string object into null before it reaches WriteString.
    /// </summary>
    protected override void WriteObject(object obj)
    {
        this.WriteString(obj as string);
    }

    internal void WriteString(string value)
    {
        // Encoding.Unicode is UTF-16 little-endian, and ReadObject must decode with the same
        // encoding.
        this.WriteBase64(value, Encoding.Unicode);
    }

    protected override object ReadObject()
    {
        return this.ReadBase64(Encoding.Unicode);
    }
}

[ClassId("DBD33F8C-C033-4014-8C74-CD7DB43DA79C")]
[SerializationVersion(1)]
internal sealed class LogDecayFilter : IFrameProcessor, IMxSerializable
{
    private double _CoolingRate;
    private int _Height;
    private DateTime[] _Timestamps;
    private int _Width;
    private ScaledDataFrame[] dataframes;
    private static double[] LogTable;
    private double slope_;
    private ushort[] thresholds_;
    private bool modifying_;

    /// <summary>
    /// LogTable[0] stays 0. ProcessAt only looks up the table once elapsed seconds exceed 1, so
    /// index 0 is never read there.
    /// </summary>
    static LogDecayFilter()
    {
        LogTable = new double[0x2710];
        for (int i = 1; i < LogTable.Length; i++)
        {
            LogTable[i] = Math.Log((double) i);
        }
    }

    public LogDecayFilter()
    {
        this.SetSensitivity(1.0);
        this.SetDecayRate(1.0);
        this.setModifying(false);
    }

    /// <summary>
    /// Derives the decay rate from pixel (0,0) of the first frame as (value/Scale - 100) /
    /// ln(seconds since DateTime.MinValue), rounded to two decimals. For example, 150 after scaling
    /// with a log of 25 gives 50/25 = 2, then 200.5 truncates to 200, giving 2.00. The frames are
    /// not rewritten here, because slope_ is set directly rather than through SetDecayRate.
    /// </summary>
    public LogDecayFilter(ScaledDataFrame[] frames)
    {
        this.SetSensitivity(0.1);
        this.dataframes = frames;
        PixelFrame frame = frames[0];
        double totalSeconds = frames[0].TimeStamp.Subtract(DateTime.MinValue).TotalSeconds;
        this.slope_ = ((int) (((((frame.getData(0, 0) / frame.Scale) - 100.0) / Math.Log(totalSeconds)) * 100.0) + 0.5)) / 100.0;
        this.setModifying(false);
    }

    public LogDecayFilter(double sensitivity, double decayRate)
    {
        this.SetSensitivity(sensitivity);
        this.SetDecayRate(decayRate);
        this.setModifying(false);
    }

    /// <summary>
    /// Only the two doubles are restored, so the modifying flag stays false and the thresholds stay
    /// null until Configure runs.
    /// </summary>
    protected LogDecayFilter(MxSerializationInfo info, MxSerializationType context)
    {
        this.SetSensitivity((double) info.GetDouble("timeConstant"));
        this.SetDecayRate((double) info.GetDouble("slope"));
    }

    public double GetSensitivity()
    {
        return this._CoolingRate;
    }

    public void SetSensitivity(double value)
    {
        this._CoolingRate = value;
    }

    public double GetDecayRate()
    {
        return this.slope_;
    }

    /// <summary>
    /// When frames were supplied, every pixel of every stored frame is overwritten with (slope *
    /// ln(seconds since MinValue) + 100) * Scale. This inverts the formula the frames constructor
    /// uses to derive the slope. With no frames, the value is only stored.
    /// </summary>
    public void SetDecayRate(double value)
    {
        this.slope_ = value;
        if (this.dataframes != null)
        {
            foreach (PixelFrame frame in this.dataframes)
            {
                for (int i = 0; i < frame.Width; i++)
                {
                    for (int j = 0; j < frame.Height; j++)
                    {
                        TimeSpan span = frame.TimeStamp.Subtract(DateTime.MinValue);
                        frame.setData(i, j, (ushort) (((this.slope_ * Math.Log(span.TotalSeconds)) + 100.0) * frame.Scale));
                    }
                }
            }
        }
    }

    /// <summary>
    /// True once Configure has set the thresholds.
    /// </summary>
    public bool IsConfigured()
    {
        return this.thresholds_ != null;
    }

    /// <summary>
    /// Both arrays are row-major, with index j * Width + i; with Width 4, pixel (1,2) maps to 9.
    /// Each threshold comes from calling src with the pixel coordinates and the current
    /// sensitivity. Each timestamp starts at MinValue, which marks a pixel not currently above its
    /// threshold.
    /// </summary>
    public void Configure(SampleProvider src, Size roiSize)
    {
        this.setModifying(true);
        this._Width = roiSize.Width;
        this._Height = roiSize.Height;
        this._Timestamps = new DateTime[this._Width * this._Height];
        this.thresholds_ = new ushort[this._Width * this._Height];
        for (int i = 0; i < this._Width; i++)
        {
            for (int j = 0; j < this._Height; j++)
            {
                this._Timestamps[(j * this._Width) + i] = DateTime.MinValue;
                this.thresholds_[(j * this._Width) + i] = src.Invoke(i, j, this.GetSensitivity());
            }
        }
    }

    public void Process(IDataFrame iframe)
    {
        this.ProcessAt(iframe, new Point(0, 0));
    }

    /// <summary>
    /// Offset moves the configured region within the frame, so pixel (i,j) of the region reads
    /// frame pixel (i+X, j+Y).
    /// </summary>
    public void ProcessAt(IDataFrame iframe, Point offset)
    {
        double elapsedSeconds;
        if (!this.IsModifying)
        {
            throw new InvalidOperationException("An initial threshold must be set using the initialize() routine.");
        }
        // A zero decay rate skips the whole loop, so timestamps are not updated while it is zero.
        if (this.slope_ != 0.0)
        {
            for (int i = 0; i < this._Width; i++)
            {
                for (int j = 0; j < this._Height; j++)
                {
                    // Dropping to or below the threshold clears the timestamp, and the next
                    // crossing restarts the elapsed time from zero.
                    if (iframe.getData(i + offset.X, j + offset.Y) <= this.thresholds_[(j * this._Width) + i])
                    {
                        this._Timestamps[(j * this._Width) + i] = DateTime.MinValue;
                    }
                    else
                    {
                        if (this._Timestamps[(j * this._Width) + i] == DateTime.MinValue)
                        {
                            this._Timestamps[(j * this._Width) + i] = iframe.TimeStamp;
                        }
                        elapsedSeconds = iframe.TimeStamp.Subtract(this._Timestamps[(j * this._Width) + i]).TotalSeconds;
                        // Pixels above threshold for one second or less are left unchanged.
                        if (elapsedSeconds > 1.0)
                        {
                            // Below the table size, the seconds are truncated to an integer index.
                            // For example, pixel 500 with rate 10 after 20.5 s uses ln 20 ≈ 2.996,
                            // so 500 - 29.96 + 0.5 = 470.54, which casts to 470. The result is
                            // clamped to 0..65535 before the cast.
                            if (elapsedSeconds < LogTable.Length)
                            {
                                iframe.setData(i + offset.X, j + offset.Y, (ushort) Math.Min(65535.0, Math.Max((iframe.getData(i + offset.X, j + offset.Y) - (this.GetDecayRate() * LogTable[Math.Min((int) elapsedSeconds, LogTable.Length - 1)])) + 0.5, 0.0)));
                            }
                            else
                            {
                                // Beyond the table, the exact log of the fractional seconds is
                                // used instead of a truncated index.
                                iframe.setData(i + offset.X, j + offset.Y, (ushort) Math.Min(65535.0, Math.Max((iframe.getData(i + offset.X, j + offset.Y) - (this.GetDecayRate() * Math.Log(elapsedSeconds))) + 0.5, 0.0)));
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only the flag is cleared; thresholds and timestamps remain. ProcessAt throws until Configure
    /// runs again.
    /// </summary>
    public void reset()
    {
        this.setModifying(false);
    }

    public bool IsModifying
    {
        get
        {
            return this.modifying_;
        }
    }

    private void setModifying(bool value)
    {
        this.modifying_ = value;
    }

    public void GetObjectData(MxSerializationInfo info, MxSerializationType context)
    {
        info.AddValue("timeConstant", this.GetSensitivity());
        info.AddValue("slope", this.GetDecayRate());
    }
}

/// <summary>
/// Because this is a struct, the Write methods change only the instance they are called on, and
/// copies keep their old values.
/// </summary>
internal struct NamedValue : IValueWriter
{
    private byte thread_;
    private ValueType data_;
    private string unique_;

    internal NamedValue(string unique, ValueType data) : this(unique, data, 0)
    {
    }

    internal NamedValue(string unique, ValueType data, byte thread)
    {
        this.unique_ = unique;
        this.data_ = data;
        this.thread_ = thread;
    }

    public string UniqueName
    {
        get
        {
            return this.unique_;
        }
    }

    public void Write(string value)
    {
        this.unique_ = value;
    }

    public object Data
    {
        get
        {
            return this.data_;
        }
    }

    /// <summary>
    /// Casting to ValueType throws InvalidCastException for reference-type objects; null is stored
    /// as null.
    /// </summary>
    public void Write(object value)
    {
        this.data_ = (ValueType) value;
    }

    /// <summary>
    /// Returns null when no data is held.
    /// </summary>
    public Type DataType
    {
        get
        {
            if (this.data_ != null)
            {
                return this.data_.GetType();
            }
            return null;
        }
    }

    public byte ThreadId
    {
        get
        {
            return this.thread_;
        }
    }
}

/// <summary>
/// Maps the handler onto Stopwatch: Reset stops and zeroes it, Start resumes it, and Stop pauses
/// it. Elapsed time therefore accumulates over several enter/exit pairs until ResetTimer.
/// </summary>
internal sealed class StopwatchTimer : Stopwatch, IStateHandler
{
    void IStateHandler.ResetTimer()
    {
        this.Reset();
    }

    void IStateHandler.OnEnter()
    {
        this.Start();
    }

    void IStateHandler.OnExit()
    {
        this.Stop();
    }

    long IStateHandler.ElapsedMilliseconds
    {
        get
        {
            return this.ElapsedMilliseconds;
        }
    }
}

internal sealed class SerializationVersionAttribute : Attribute
{
    private int Version;

    public SerializationVersionAttribute(int version)
    {
        this.Version = version;
    }

    public int GetVersion()
    {
        return this.Version;
    }
}

internal sealed class TickTimer : IStateHandler
{
    private uint m_Start;

    public TickTimer()
    {
        // timeBeginPeriod(1) requests 1 ms system timer resolution so that timeGetTime readings
        // are finer.
        TimeBeginPeriod(1);
    }

    public void ResetTimer()
    {
    }

    /// <summary>
    /// Only the start tick is recorded. OnExit does nothing, so ElapsedMilliseconds keeps growing
    /// until the next OnEnter.
    /// </summary>
    public void OnEnter()
    {
        this.m_Start = TimeGetTime();
    }

    public void OnExit()
    {
    }

    [DllImport("winmm.dll", EntryPoint = "timeGetTime")]
    public static extern uint TimeGetTime();
    [DllImport("winmm.dll", EntryPoint = "timeBeginPeriod")]
    private static extern uint TimeBeginPeriod(uint x);
    [DllImport("winmm.dll", EntryPoint = "timeEndPeriod")]
    private static extern uint TimeEndPeriod(uint x);

    public long ElapsedMilliseconds
    {
        get
        {
            // The subtraction is on uints, so it stays correct when the millisecond counter wraps
            // past 2^32. Before any OnEnter, the start is 0 and the result is the raw tick count.
            return (TimeGetTime() - this.m_Start);
        }
    }
}

internal sealed class BinaryObjectSerializer : XmlSerializerBase
{
    private string valueAssemblyName;

    internal BinaryObjectSerializer(XmlReader rdr) : base(rdr)
    {
    }

    internal BinaryObjectSerializer(XmlWriter wrt) : base(wrt)
    {
    }

    protected override void WriteBody(object obj)
    {
        // The object is fully serialized into memory first, so its length is known before the
        // bytecount attribute is written.
        this.writer.WriteStartElement("Data");
        MemoryStream output = new MemoryStream();
        BinaryFormatter formatter = new BinaryFormatter();
        formatter.Serialize(output, obj);
        // WriteBinHex takes an int count, so a length above int.MaxValue cannot be written.
        if (output.Length > 0x7fffffffL)
        {
            throw new ArgumentOutOfRangeException("Object is too large to be automatically serialized in XML");
        }
        this.writer.WriteAttributeString("bytecount", output.Length.ToString());
        // GetBuffer can be longer than the data, so the count is limited to output.Length.
        this.writer.WriteBinHex(output.GetBuffer(), 0, (int) output.Length);
        this.writer.WriteEndElement();
    }

    protected override void WriteMetadata(object obj)
    {
        Type type = obj.GetType();
        this.writer.WriteElementString("ClassName", type.FullName);
        // Parsing the full assembly name keeps only its simple name, without version, culture or
        // key.
        this.writer.WriteElementString("AssemblyName", new AssemblyName(type.Assembly.FullName).Name);
    }

    protected override object ReadBody()
    {
        // ReadHeader must run first: it opens the Object element and sets valueAssemblyName, which
        // is passed to the binder below.
        int byteCount = int.Parse(this.reader.GetAttribute("bytecount"));
        this.reader.ReadStartElement("Data");
        byte[] buffer = new byte[byteCount + 1];
        this.reader.ReadContentAsBinHex(buffer, 0, byteCount + 1);
        this.reader.ReadEndElement();
        // The first call closes Data; the second closes the Object element opened in ReadHeader.
        this.reader.ReadEndElement();
        MemoryStream serializationStream = new MemoryStream(buffer);
        BinaryFormatter formatter = new BinaryFormatter();
        formatter.Binder = new BinaryFormatSerializer.RestrictedBinder(null, valueAssemblyName);
        return formatter.Deserialize(serializationStream);
    }

    protected override void ReadHeader()
    {
        this.reader.ReadStartElement("Object");
        // The class name is read only to advance past it; its value is not kept.
        this.reader.ReadElementString("ClassName");
        valueAssemblyName = this.reader.ReadElementString("AssemblyName");
    }
}
