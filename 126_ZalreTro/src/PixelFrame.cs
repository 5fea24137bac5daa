/*
 * Holds one rectangular frame of 16-bit pixel values in a flat row-major array, where the pixel at
 * (column, row) sits at row * width + column, along with a timestamp, gain, delay, scale, units, a
 * flag and info text. Raw values relate to physical values through Scale: text export divides by
 * it, while ParseFrame and ClipToRange multiply by it. Many methods edit Pixels in place, such as
 * arithmetic, masking, clipping, shifting and smoothing, while transformFrame, Crop, BlurNeighbors
 * and Clone build other frames. Per-mask statistics combine masked sums, nonzero counts and
 * centroids and are cached under a lock. Flagged frames return no statistics.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using ZalreTro;

/// <summary>
/// Frame type that is written and read by the Mx serialization through GetObjectData and the
/// protected serialization constructor.
/// </summary>
[SerializationVersion(1), ClassId("EB67997D-D526-4035-8923-B73DF4203EB5")]
internal class PixelFrame : IDataFrame, IMxSerializable
{
    /// <summary>
    /// Row-major pixel buffer whose length is height * width. It is public, so callers can index it
    /// directly. InpaintMasked assigns a new array here, while Shift, LoadPixels and ClearPixels
    /// write into the existing one.
    /// </summary>
    public ushort[] Pixels;
    private int width;
    private int height;
    /// <summary>
    /// Units stamped on the Measurement values produced by ComputeStatistics.
    /// </summary>
    protected BrisaVoDataUnits units;
    private int delay;
    private int gain;
    /// <summary>
    /// Maps a mask to its computed FrameBundle. Lookups use the dictionary's equality for BoolFrame
    /// keys, and every access goes through syncRoot.
    /// </summary>
    private Dictionary<BoolFrame, FrameBundle> statisticsCache;
    private DateTime timeStamp;
    private bool flagged;
    private string info;
    /// <summary>
    /// Number of raw pixel counts per physical unit. For example, with a scale of 10 a raw value of
    /// 250 is exported as 25. SetScale rejects zero, NaN and infinity.
    /// </summary>
    private double scale = 1D;
    /// <summary>
    /// Private lock object for the statistics cache, so outside code cannot lock on the frame and
    /// block cache access.
    /// </summary>
    private object syncRoot = new object();
    /// <summary>
    /// Creates an all-zero frame. The buffer holds height * width values, so a 4 x 3 frame gets 12
    /// zeros. Scale starts at 1 and flagged starts false.
    /// </summary>
    public PixelFrame(int width, int height, DateTime timeStamp, int gain, int delay)
    {
        this.SetStatisticsCache(new Dictionary<BoolFrame, FrameBundle>());
        this.width = width;
        this.height = height;
        SetTimeStamp(timeStamp);
        this.Pixels = new ushort[height * width];
        this.SetGain(gain);
        this.SetDelay(delay);
    }
    /// <summary>
    /// Copies the first height * width values of pixels into a new buffer. The frame does not share
    /// the caller's array, so later changes to either one stay separate. A shorter array makes
    /// Array.Copy throw.
    /// </summary>
    public PixelFrame(int width, int height, ushort[] pixels, DateTime timeStamp, int gain, int delay) : this(width, height, timeStamp, gain, delay)
    {
        System.Array.Copy(pixels, this.Pixels, height * width);
    }
    /// <summary>
    /// Rebuilds a frame from serialized data. Delay and gain fall back to 0 when their entries are
    /// missing. Scale is assigned directly, without the checks in SetScale.
    /// </summary>
    protected PixelFrame(MxSerializationInfo serializationInfo, MxSerializationType serializationType)
    {
        this.width = serializationInfo.GetInt32(ResourceStrings.LookupString(1965461936));
        this.height = serializationInfo.GetInt32(ResourceStrings.LookupString(1965461892));
        this.scale = serializationInfo.GetDouble(ResourceStrings.LookupString(1965461899));
        this.SetUnits((BrisaVoDataUnits) serializationInfo.GetInt32(ResourceStrings.LookupString(1965461919)));
        if (serializationInfo.ContainsName(ResourceStrings.LookupString(1965462115)))
        {
            this.SetDelay(serializationInfo.GetInt32(ResourceStrings.LookupString(1965462115)));
        }
        else
        {
            this.SetDelay(0);
        }
        if (serializationInfo.ContainsName(ResourceStrings.LookupString(1965462135)))
        {
            this.SetGain(serializationInfo.GetInt32(ResourceStrings.LookupString(1965462135)));
        }
        else
        {
            this.SetGain(0);
        }
        // The timestamp may be stored either as a DateTime or as a raw tick count. When reading it
        // as a DateTime throws, the same entry is read again as Int64 ticks. When that entry is
        // missing entirely, a second key is read instead.
        if (serializationInfo.ContainsName(ResourceStrings.LookupString(1965462136)))
        {
            try
            {
                SetTimeStamp(serializationInfo.GetDateTime(ResourceStrings.LookupString(1965462136)));
            }
            catch (System.Exception)
            {
                SetTimeStamp(new DateTime(serializationInfo.GetInt64(ResourceStrings.LookupString(1965462136))));
            }
        }
        else
        {
            SetTimeStamp(serializationInfo.GetDateTime(ResourceStrings.LookupString(1965462088)));
        }
        switch (serializationType)
        {
            case MxSerializationType.Binary:
                object value = serializationInfo.GetValue(ResourceStrings.LookupString(1965462109));
                // Binary data may hold a two-dimensional array. Buffer.BlockCopy copies its memory
                // in row-major order, which matches the flat layout of Pixels. A one-dimensional
                // array is taken over as the buffer itself, without copying.
                if (value is ushort[,])
                {
                    this.Pixels = new ushort[this.height * this.width];
                    System.Buffer.BlockCopy((ushort[,]) value, 0, this.Pixels, 0, System.Buffer.ByteLength(this.Pixels));
                }
                else
                {
                    this.Pixels = (ushort[]) value;
                }
                break;
            case MxSerializationType.Xml:
                // XML data is one comma-separated string. Empty entries are dropped, so a trailing
                // comma does no harm. The count must equal height * width, otherwise the
                // constructor throws before any value is parsed.
                string[] values = serializationInfo.GetString(ResourceStrings.LookupString(1965462109)).Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
                if (this.height * this.width != values.Length)
                {
                    throw new MxInvalidValueException(string.Format(ResourceStrings.LookupString(1965462054), this.height, this.width, values.Length));
                }
                this.Pixels = new ushort[this.height * this.width];
                for (int index = 0; index < this.Pixels.Length; index++)
                {
                    this.Pixels[index] = ushort.Parse(values[index]);
                }
                break;
        }
        // The cache is created last because this constructor does not chain to the public ones.
        SetStatisticsCache(new Dictionary<BoolFrame, FrameBundle>());
    }
    /// <summary>
    /// Copy constructor used by Clone. The chained constructor copies the pixels, and this body
    /// then carries over the flag, scale and units. Info and cached statistics are not copied.
    /// </summary>
    protected PixelFrame(PixelFrame source) : this(source.Width, source.Height, source.Pixels, source.TimeStamp, source.Gain, source.Delay)
    {
        this.SetFlagged(source.IsFlagged());
        this.SetScale(source.Scale);
        SetUnits(source.Units);
    }
    public int Delay
    {
        get
        {
            return this.delay;
        }
    }
    private void SetDelay(int value)
    {
        this.delay = value;
    }
    public int Gain
    {
        get
        {
            return this.gain;
        }
    }
    private void SetGain(int value)
    {
        this.gain = value;
    }
    public int Width
    {
        get
        {
            return this.width;
        }
    }
    public int Height
    {
        get
        {
            return this.height;
        }
    }
    public double Scale
    {
        get
        {
            return this.scale;
        }
    }
    /// <summary>
    /// Rejects values that would make the divisions by Scale during export and statistics
    /// meaningless. Negative values are accepted.
    /// </summary>
    public void SetScale(double value)
    {
        if ((((value == 0) || double.IsNaN(value)) || double.IsInfinity(value)))
        {
            throw new System.ArgumentOutOfRangeException(ResourceStrings.LookupString(1965462209));
        }
        this.scale = value;
    }
    public virtual BrisaVoDataUnits Units
    {
        get
        {
            return this.units;
        }
    }
    public virtual void SetUnits(BrisaVoDataUnits value)
    {
        this.units = value;
    }
    private Dictionary<BoolFrame, FrameBundle> GetStatisticsCache()
    {
        return this.statisticsCache;
    }
    private void SetStatisticsCache(Dictionary<BoolFrame, FrameBundle> value)
    {
        this.statisticsCache = value;
    }
    public DateTime TimeStamp
    {
        get
        {
            return this.timeStamp;
        }
    }
    public void SetTimeStamp(DateTime value)
    {
        this.timeStamp = value;
    }
    public bool IsFlagged()
    {
        return this.flagged;
    }
    public void SetFlagged(bool value)
    {
        this.flagged = value;
    }
    /// <summary>
    /// Takes over the source's pixels, flag, scale and timestamp. The buffer is reallocated only
    /// when the dimensions differ, so a source of the same size is copied into the existing array.
    /// Units, gain, delay and info keep their current values.
    /// </summary>
    public virtual void CopyFrom(PixelFrame source)
    {
        if (((source.height != this.height) || (source.width != this.width)))
        {
            this.height = source.height;
            this.width = source.width;
            this.Pixels = new ushort[this.height * this.width];
        }
        System.Array.Copy(source.Pixels, this.Pixels, (this.width * this.height));
        this.SetFlagged(source.IsFlagged());
        SetScale(source.Scale);
        this.SetTimeStamp(source.TimeStamp);
    }
    /// <summary>
    /// Compares the flattened pixel arrays, units and scale. Timestamp, gain, delay and flag are
    /// ignored. Width and height are not compared on their own, so a 2 x 3 frame and a 3 x 2 frame
    /// with the same values match.
    /// </summary>
    public bool HasSameContent(PixelFrame other)
    {
        return (((ArraysEqual<ushort>(this.Pixels, other.Pixels) && (this.Units == other.Units)) && (this.Scale == other.Scale)));
    }
    /// <summary>
    /// Adds another frame of the same size pixel by pixel. The cast to ushort keeps only the low 16
    /// bits, so 65000 + 1000 becomes 464.
    /// </summary>
    public void AddFrame(PixelFrame other)
    {
        if (((other.Width != this.Width) || (other.Height != this.Height)))
        {
            throw new System.Exception(ResourceStrings.LookupString(1965462182));
        }
        for (int index = 0; index < this.Pixels.Length; index++)
        {
            this.Pixels[index] = ((ushort) (this.Pixels[index] + other.Pixels[index]));
        }
    }
    /// <summary>
    /// Subtracts in int and then clamps at zero, so 5 - 9 gives 0 rather than a wrapped value.
    /// </summary>
    public void SubtractFrame(PixelFrame other)
    {
        if (((other.Width != this.Width) || (other.Height != this.Height)))
        {
            throw new System.Exception(ResourceStrings.LookupString(1965462182));
        }
        for (int index = 0; index < this.Pixels.Length; index++)
        {
            this.Pixels[index] = ((ushort) (System.Math.Max(0, (this.Pixels[index] - other.Pixels[index]))));
        }
    }
    /// <summary>
    /// Zeroes every pixel strictly below threshold. A threshold of 0 or less leaves the frame
    /// unchanged.
    /// </summary>
    public void ZeroBelow(int threshold)
    {
        for (int index = 0; index < this.Pixels.Length; index++)
        {
            if (this.Pixels[index] < threshold)
            {
                this.Pixels[index] = 0;
            }
        }
    }
    /// <summary>
    /// Writes the pixel at (column, row) using the row-major index. Only the flat index is
    /// range-checked by the array.
    /// </summary>
    public void setData(int column, int row, ushort value)
    {
        this.Pixels[((row * this.width) + column)] = value;
    }
    /// <summary>
    /// Copies values into the existing buffer, which keeps Pixels pointing at the same array. The
    /// length must match exactly, otherwise IncompatibleFrameException is thrown.
    /// </summary>
    public void LoadPixels(ushort[] values)
    {
        if (this.Pixels.Length != values.Length)
        {
            throw new IncompatibleFrameException(ResourceStrings.LookupString(1965462204));
        }
        System.Buffer.BlockCopy(values, 0, this.Pixels, 0, System.Buffer.ByteLength(values));
    }
    /// <summary>
    /// Replaces each masked pixel with the rounded mean of the unmasked pixels in its 3 x 3
    /// neighbourhood. For example, unmasked neighbours 10 and 11 give 10.5 + 0.5, which truncates
    /// to 11. Working in place is fine because only masked pixels are written and only unmasked
    /// pixels are read.
    /// </summary>
    public void SmoothMasked(BoolFrame mask)
    {
        for (int row = 0; row < this.Height; row++)
        {
            for (int column = 0; column < this.Width; column++)
            {
                if (mask.GetPixel(column, row))
                {
                    int sum = 0;
                    int count = 0;
                    for (int y = row - 1; y <= (row + 1); y++)
                    {
                        for (int x = column - 1; x <= (column + 1); x++)
                        {
                            if (((((((y >= 0) && (x >= 0)) && (y < this.height)) && (x < this.width)) && !mask.GetPixel(x, y))))
                            {
                                sum += this.Pixels[((y * this.width) + x)];
                                count++;
                            }
                        }
                    }
                    this.Pixels[((row * this.width) + column)] = (ushort) ((((double) sum) / ((double) count)) + 0.5);
                }
            }
        }
    }
    /// <summary>
    /// Returns true when every pixel is zero, including for a zero-length buffer.
    /// </summary>
    public bool IsEmpty()
    {
        for (int index = 0; index < this.Pixels.Length; index++)
        {
            if (0 != this.Pixels[index])
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Rotates and optionally mirrors the frame into a new frame. For 90 and 270 degrees, width and
    /// height are swapped. The result takes the timestamp, gain and delay, but keeps the default
    /// scale of 1 and the default units and flag. Any angle other than 0, 90, 180 or 270 returns an
    /// all-zero frame of the same size.
    /// </summary>
    public IDataFrame transformFrame(int angle, bool mirror)
    {
        PixelFrame result;
        if (((angle == 90) || (angle == 270)))
        {
            result = new PixelFrame(this.height, this.width, this.TimeStamp, this.Gain, this.Delay);
        }
        else
        {
            result = new PixelFrame(this.width, this.height, this.TimeStamp, this.Gain, this.Delay);
        }
        if (!mirror)
        {
            if (0 == angle)
            {
                System.Buffer.BlockCopy(this.Pixels, 0, result.Pixels, 0, System.Buffer.ByteLength(this.Pixels));
            }
            else
            {
                // Each source pixel (x, y) moves to result column height-1-y and row x. For
                // example, the source's top-left pixel ends up in the result's top-right corner.
                if (90 == angle)
                {
                    for (int row = 0; row < this.height; row++)
                    {
                        for (int column = 0; column < this.width; column++)
                        {
                            result.setData(row, column, this.Pixels[((((this.height - row) - 1) * this.width) + column)]);
                        }
                    }
                }
                else
                {
                    if (180 == angle)
                    {
                        for (int row = 0; row < this.height; row++)
                        {
                            for (int column = 0; column < this.width; column++)
                            {
                                // Result (c, r) takes source (width-1-c, height-1-r), which is a
                                // half turn.
                                result.setData(column, row, this.Pixels[((((this.height - row) - 1) * this.width) + (this.width - column - 1))]);
                            }
                        }
                    }
                    else
                    {
                        // Each source pixel (x, y) moves to result column y and row width-1-x, so
                        // the top-left corner ends up bottom-left.
                        if (270 == angle)
                        {
                            for (int row = 0; row < this.height; row++)
                            {
                                for (int column = 0; column < this.width; column++)
                                {
                                    result.setData(row, column, this.Pixels[((row * this.width) + (this.width - column - 1))]);
                                }
                            }
                        }
                    }
                }
            }
        }
        else
        {
            if (0 == angle)
            {
                for (int row = 0; row < this.height; row++)
                {
                    for (int column = 0; column < this.width; column++)
                    {
                        // Without rotation, mirroring flips left to right: result (c, r) takes
                        // source (width-1-c, r).
                        result.setData(column, row, this.Pixels[((row * this.width) + (this.width - column - 1))]);
                    }
                }
            }
            else
            {
                if (90 == angle)
                {
                    for (int row = 0; row < this.height; row++)
                    {
                        for (int column = 0; column < this.width; column++)
                        {
                            // Result column r and row c take source (width-1-c, height-1-r).
                            result.setData(row, column, this.Pixels[((((this.height - row) - 1) * this.width) + (this.width - column - 1))]);
                        }
                    }
                }
                else
                {
                    if (180 == angle)
                    {
                        for (int row = 0; row < this.height; row++)
                        {
                            for (int column = 0; column < this.width; column++)
                            {
                                // Result (c, r) takes source (c, height-1-r), which flips the
                                // frame top to bottom.
                                result.setData(column, row, this.Pixels[((((this.height - row) - 1) * this.width) + column)]);
                            }
                        }
                    }
                    else
                    {
                        if (270 == angle)
                        {
                            for (int row = 0; row < this.height; row++)
                            {
                                for (int column = 0; column < this.width; column++)
                                {
                                    // Result column r and row c take source (c, r), which swaps
                                    // rows and columns.
                                    result.setData(row, column, this.Pixels[((row * this.width) + column)]);
                                }
                            }
                        }
                    }
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Writes the same entries that the serialization constructor reads. Binary form stores the
    /// pixel array as it is. XML form writes comma-joined decimal values and removes the final
    /// comma.
    /// </summary>
    public virtual void GetObjectData(MxSerializationInfo serializationInfo, MxSerializationType serializationType)
    {
        serializationInfo.AddValue(ResourceStrings.LookupString(1965461936), this.Width);
        serializationInfo.AddValue(ResourceStrings.LookupString(1965461892), this.Height);
        serializationInfo.AddValue(ResourceStrings.LookupString(1965461899), this.Scale);
        serializationInfo.AddValue(ResourceStrings.LookupString(1965461919), (int) this.Units);
        serializationInfo.AddValue(ResourceStrings.LookupString(1965462136), this.TimeStamp);
        serializationInfo.AddValue(ResourceStrings.LookupString(1965462135), this.Gain);
        serializationInfo.AddValue(ResourceStrings.LookupString(1965462115), this.Delay);
        switch (serializationType)
        {
            case MxSerializationType.Binary:
                serializationInfo.AddValue(ResourceStrings.LookupString(1965462109), this.Pixels);
                break;
            case MxSerializationType.Xml:
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                foreach (ushort pixel in this.Pixels)
                {
                    builder.Append(pixel).Append(',');
                }
                builder.Remove((builder.Length - 1), 1);
                serializationInfo.AddValue(ResourceStrings.LookupString(1965462109), builder.ToString());
                break;
        }
    }
    /// <summary>
    /// Virtual, so derived frames can return their own type. BlurNeighbors relies on this and casts
    /// the result back to PixelFrame.
    /// </summary>
    public virtual IDataFrame Clone()
    {
        return new PixelFrame(this);
    }
    /// <summary>
    /// Returns a copy of the buffer, so changes to it do not reach the frame.
    /// </summary>
    public ushort[] getData()
    {
        return (ushort[]) this.Pixels.Clone();
    }
    public ushort getData(int column, int row)
    {
        return this.Pixels[((row * this.width) + column)];
    }
    public virtual string Info
    {
        get
        {
            return this.info;
        }
    }
    public virtual void SetInfo(string value)
    {
        this.info = value;
    }
    /// <summary>
    /// Limits are given in physical units and converted to raw counts by multiplying by Scale; the
    /// lower limit is truncated and the upper one capped at 65535. For example, with scale 10,
    /// lower 2.5 and upper 100, pixels below 25 become 0 (not 25) and pixels above 1000 become
    /// 1000.
    /// </summary>
    public void ClipToRange(double lower, double upper)
    {
        ushort lowerLimit = (ushort) (lower * this.Scale);
        ushort upperLimit = (ushort) ((upper * this.Scale) > 65535D ? 65535 : (upper * this.Scale));
        for (int index = 0; index < this.Pixels.Length; index++)
        {
            if (this.Pixels[index] < lowerLimit)
            {
                this.Pixels[index] = 0;
            }
            else
            {
                if (this.Pixels[index] > upperLimit)
                {
                    this.Pixels[index] = upperLimit;
                }
            }
        }
    }
    public void ClipToRange(ZalreTro.Range range)
    {
        this.ClipToRange(range.Threshold, range.UpperThreshold);
    }
    /// <summary>
    /// Copies the rectangle at location of the given size into a new frame with the same timestamp,
    /// gain, delay, scale and units. A crop that covers the whole frame returns this same instance
    /// rather than a copy, so changes to the result then affect this frame.
    /// </summary>
    public PixelFrame Crop(Point location, Size size)
    {
        if (((((location.X == 0) && (location.Y == 0)) && (size.Width == this.Width)) && (size.Height == this.Height)))
        {
            return this;
        }
        // The rectangle must lie inside the frame. For example, X = 2 with Width = 5 needs a frame
        // width of at least 7, otherwise MxWrongFrameSizeException is thrown.
        if (((((location.Y < 0) || ((location.Y + size.Height) > this.Height)) || (location.X < 0)) || ((location.X + size.Width) > this.Width)))
        {
            throw new MxWrongFrameSizeException(string.Format(ResourceStrings.LookupString(1965462368), size.Height, size.Width, location.X, location.Y, this.Height, this.Width), ((System.Exception) null));
        }
        PixelFrame result = new PixelFrame(size.Width, size.Height, this.TimeStamp, this.Gain, this.Delay);
        for (int row = 0; row < result.Height; row++)
        {
            for (int column = 0; column < result.Width; column++)
            {
                result.Pixels[((row * size.Width) + column)] = this.Pixels[(((location.Y + row) * this.width) + (location.X + column))];
            }
        }
        result.SetScale(this.Scale);
        result.SetUnits(this.Units);
        return result;
    }
    /// <summary>
    /// Two arrays are equal when they are the same reference, or when both are non-null, have the
    /// same length and have equal elements at every index, as judged by the default comparer.
    /// </summary>
    private static bool ArraysEqual<T>(T[] first, T[] second)
    {
        if (object.ReferenceEquals(first, second))
        {
            return true;
        }
        if ((((first == null) || (second == null)) || (first.Length != second.Length)))
        {
            return false;
        }
        EqualityComparer<T> comparer = EqualityComparer<T>.Default;
        for (int index = 0; index < first.Length; index++)
        {
            if (!comparer.Equals(first[index], second[index]))
            {
                return false;
            }
        }
        return true;
    }
    public DoublePair GetCentroid()
    {
        Rectangle bounds = new Rectangle(0, 0, this.Width, this.Height);
        return this.GetRectangleCentroid(bounds);
    }
    /// <summary>
    /// Computes the intensity-weighted mean position over masked pixels. When all masked pixels are
    /// zero, it falls back to the plain mean of the masked coordinates. A null mask means the whole
    /// frame.
    /// </summary>
    public DoublePair GetMaskedCentroid(BoolFrame mask)
    {
        if (null == mask)
        {
            return GetCentroid();
        }
        double total = 0D;
        double weightedX = 0D;
        double weightedY = 0D;
        int sumX = 0;
        int sumY = 0;
        int count = 0;
        for (int row = 0; row < this.Height; row++)
        {
            for (int column = 0; column < this.Width; column++)
            {
                if (mask.GetPixel(column, row))
                {
                    int value = this.Pixels[((row * this.width) + column)];
                    weightedX += (value * column);
                    weightedY += (value * row);
                    sumX += column;
                    sumY += row;
                    count++;
                    total += value;
                }
            }
        }
        if (total != 0D)
        {
            return new DoublePair(weightedX / total, weightedY / total);
        }
        return new DoublePair((sumX / ((double) count)), (sumY / ((double) count)));
    }
    /// <summary>
    /// Computes the intensity-weighted centre of the rectangle, in frame coordinates. When the
    /// rectangle sums to zero, the result is its centre using integer halves, so X = 0 with Width =
    /// 5 gives 2.
    /// </summary>
    public DoublePair GetRectangleCentroid(Rectangle bounds)
    {
        double total = 0;
        double weightedX = 0;
        double weightedY = 0;
        for (int row = bounds.Top; row < bounds.Bottom; row++)
        {
            for (int column = bounds.Left; column < bounds.Right; column++)
            {
                int value = this.Pixels[((row * this.width) + column)];
                weightedX += (value * column);
                weightedY += (value * row);
                total += value;
            }
        }
        if (total != 0D)
        {
            return new DoublePair(weightedX / total, weightedY / total);
        }
        return new DoublePair((bounds.X + (bounds.Width / 2)), (bounds.Y + (bounds.Height / 2)));
    }
    /// <summary>
    /// Sums the pixels under each mask returned by BoolFrame.Split for this frame size, keeping the
    /// order Split returns.
    /// </summary>
    public int[] GetRegionSums(bool horizontal, bool vertical)
    {
        BoolFrame[] regions = BoolFrame.Split(this.Width, this.Height, horizontal, vertical);
        int[] sums = new int[regions.Length];
        for (int index = 0; index < regions.Length; index++)
        {
            sums[index] = this.GetMaskedSum(regions[index]);
        }
        return sums;
    }
    /// <summary>
    /// Sums all raw pixels into an int.
    /// </summary>
    public int GetTotal()
    {
        int total = 0;
        for (int index = 0; index < this.Pixels.Length; index++)
        {
            total += this.Pixels[index];
        }
        return total;
    }
    /// <summary>
    /// Returns [sum, count] over pixels greater than zero. Zero-valued pixels add nothing to either
    /// value.
    /// </summary>
    public int[] GetNonZeroStats()
    {
        int[] result = new int[2];
        foreach (ushort pixel in this.Pixels)
        {
            if (pixel > 0)
            {
                result[0] += pixel;
                result[1]++;
            }
        }
        return result;
    }
    /// <summary>
    /// Works like GetNonZeroStats but only considers masked pixels, returning [sum, count] of the
    /// masked pixels that are above zero. ComputeStatistics builds its mean from this result.
    /// </summary>
    public int[] GetMaskedCount(BoolFrame mask)
    {
        int[] result = new int[2];
        for (int row = 0; row < this.Height; row++)
        {
            for (int column = 0; column < this.Width; column++)
            {
                if (mask.GetPixel(column, row))
                {
                    if (this.Pixels[((row * this.width) + column)] > 0)
                    {
                        result[0] += this.Pixels[((row * this.width) + column)];
                        result[1]++;
                    }
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Unlike GetMaskedCount, zero-valued pixels are included, although they add nothing to the
    /// sum.
    /// </summary>
    public int GetMaskedSum(BoolFrame mask)
    {
        int sum = 0;
        for (int row = 0; row < this.Height; row++)
        {
            for (int column = 0; column < this.Width; column++)
            {
                if (mask.GetPixel(column, row))
                {
                    sum += this.Pixels[((row * this.width) + column)];
                }
            }
        }
        return sum;
    }
    /// <summary>
    /// Returns the mean, in physical units, of the largest fraction of pixels. It copies the
    /// buffer, sorts it ascending and reads from the end. The count is truncated, so 100 pixels
    /// with a fraction of 0.05 average the top 5 values divided by Scale.
    /// </summary>
    public double GetTopMean(double fraction)
    {
        int count = (this.Width * this.Height);
        ushort[] sorted = new ushort[count];
        int row = 0;
        int index = 0;
        while (row < this.Height)
        {
            int column = 0;
            while (column < this.Width)
            {
                sorted[index++] = this.getData(column++, row);
            }
            row++;
        }
        System.Array.Sort<ushort>(sorted);
        int topCount = ((int) (count * fraction));
        double sum = 0D;
        for (int position = 0; position < topCount; position++)
        {
            sum += sorted[((count - position) - 1)];
        }
        sum /= this.Scale;
        return sum / topCount;
    }
    /// <summary>
    /// Moves content by the given offsets. The pixel at (c, r) goes to (c + columnOffset, r +
    /// rowOffset), and positions with no source are set to zero. For example, a rowOffset of 1
    /// zeroes the top row. The result is built separately and then copied back into the same array.
    /// </summary>
    public void Shift(int rowOffset, int columnOffset)
    {
        ushort[] shifted = new ushort[this.height * this.width];
        for (int row = 0; row < this.Height; row++)
        {
            for (int column = 0; column < this.Width; column++)
            {
                if (((((((row - rowOffset) >= 0) && ((row - rowOffset) < this.Height)) && ((column - columnOffset) >= 0)) && ((column - columnOffset) < this.Width))))
                {
                    shifted[((row * this.width) + column)] = this.Pixels[(((row - rowOffset) * this.width) + (column - columnOffset))];
                }
                else
                {
                    shifted[((row * this.width) + column)] = 0;
                }
            }
        }
        System.Buffer.BlockCopy(shifted, 0, this.Pixels, 0, System.Buffer.ByteLength(shifted));
    }
    /// <summary>
    /// Returns 0 for an empty frame or a frame that is all zeros.
    /// </summary>
    public ushort GetMax()
    {
        ushort maximum = 0;
        foreach (ushort pixel in this.Pixels)
        {
            if (pixel > maximum)
            {
                maximum = pixel;
            }
        }
        return maximum;
    }
    /// <summary>
    /// Returns the smallest masked pixel, or the whole-frame minimum when mask is null. When no
    /// pixel is masked, the result stays at 65535.
    /// </summary>
    public ushort GetMaskedMin(BoolFrame mask)
    {
        if (null == mask)
        {
            return this.GetMinMax()[0];
        }
        ushort minimum = ushort.MaxValue;
        for (int column = 0; column < this.width; column++)
        {
            for (int row = 0; row < this.height; row++)
            {
                if (mask.GetPixel(column, row))
                {
                    if (this.Pixels[((row * this.width) + column)] < minimum)
                    {
                        minimum = this.Pixels[((row * this.width) + column)];
                    }
                }
            }
        }
        return minimum;
    }
    /// <summary>
    /// Returns 0 for an empty frame or a frame that is all zeros. GetMaskedMax uses this for a null
    /// mask.
    /// </summary>
    public ushort GetPeak()
    {
        ushort maximum = 0;
        foreach (ushort pixel in this.Pixels)
        {
            if (pixel > maximum)
            {
                maximum = pixel;
            }
        }
        return maximum;
    }
    /// <summary>
    /// Returns [minimum, maximum]. An empty buffer gives [65535, 0].
    /// </summary>
    public ushort[] GetMinMax()
    {
        ushort maximum = 0;
        ushort minimum = ushort.MaxValue;
        foreach (ushort pixel in this.Pixels)
        {
            if (pixel > maximum)
            {
                maximum = pixel;
            }
            if (pixel < minimum)
            {
                minimum = pixel;
            }
        }
        return new ushort[] {minimum, maximum};
    }
    /// <summary>
    /// Returns the largest masked pixel, or 0 when no pixel is masked.
    /// </summary>
    public ushort GetMaskedMax(BoolFrame mask)
    {
        if (null == mask)
        {
            return this.GetPeak();
        }
        ushort maximum = 0;
        for (int column = 0; column < this.width; column++)
        {
            for (int row = 0; row < this.height; row++)
            {
                if (mask.GetPixel(column, row))
                {
                    if (this.Pixels[((row * this.width) + column)] > maximum)
                    {
                        maximum = this.Pixels[((row * this.width) + column)];
                    }
                }
            }
        }
        return maximum;
    }
    /// <summary>
    /// Returns [minimum, maximum] over masked pixels. When no pixel is masked, the starting values
    /// [65535, 0] come back unchanged.
    /// </summary>
    public ushort[] GetMaskedMinMax(BoolFrame mask)
    {
        if (null == mask)
        {
            return this.GetMinMax();
        }
        ushort minimum = ushort.MaxValue;
        ushort maximum = 0;
        for (int column = 0; column < this.width; column++)
        {
            for (int row = 0; row < this.height; row++)
            {
                if (mask.GetPixel(column, row))
                {
                    if (this.Pixels[((row * this.width) + column)] > maximum)
                    {
                        maximum = this.Pixels[((row * this.width) + column)];
                    }
                    if (this.Pixels[((row * this.width) + column)] < minimum)
                    {
                        minimum = this.Pixels[((row * this.width) + column)];
                    }
                }
            }
        }
        return new ushort[] {minimum, maximum};
    }
    /// <summary>
    /// Zeroes every pixel whose mask entry is false. Dilate uses this to keep only its grown
    /// region.
    /// </summary>
    public void ApplyMask(BoolFrame mask)
    {
        for (int row = 0; row < this.Height; row++)
        {
            for (int column = 0; column < this.Width; column++)
            {
                if (!mask.GetPixel(column, row))
                {
                    this.Pixels[((row * this.width) + column)] = 0;
                }
            }
        }
    }
    /// <summary>
    /// Adds other's pixels only where the mask is set, using the same 16-bit wrap as AddFrame. The
    /// other frame must be at least as large, since it is indexed with this frame's width.
    /// </summary>
    public void AddMasked(PixelFrame other, BoolFrame mask)
    {
        for (int row = 0; row < this.Height; row++)
        {
            for (int column = 0; column < this.Width; column++)
            {
                if (mask.GetPixel(column, row))
                {
                    this.Pixels[((row * this.width) + column)] = ((ushort) (this.Pixels[((row * this.width) + column)] + other.Pixels[((row * this.width) + column)]));
                }
            }
        }
    }
    /// <summary>
    /// Produces the header labels followed by one formatted entry per pixel, each followed by the
    /// separator. Entries are in row-major order and use 1-based column and row numbers, so the
    /// first pixel is written as (1, 1). The output ends with a newline.
    /// </summary>
    public virtual string ToCoordinateList(string separator)
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder(1024);
        builder.Append(this.BuildHeader(separator));
        for (int row = 0; row < this.Height; row++)
        {
            for (int column = 0; column < this.Width; column++)
            {
                builder.Append(string.Format(ResourceStrings.LookupString(1965462277), (column + 1), (row + 1))).Append(separator);
            }
        }
        builder.Append('\n');
        return builder.ToString();
    }
    /// <summary>
    /// Works like ToCoordinateList but writes entries only for masked pixels, so each entry lines
    /// up with a value from ToMaskedDelimitedText.
    /// </summary>
    public virtual string ToMaskedCoordinateList(string separator, BoolFrame mask)
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder(1024);
        builder.Append(this.BuildHeader(separator));
        for (int row = 0; row < this.Height; row++)
        {
            for (int column = 0; column < this.Width; column++)
            {
                if (mask.GetPixel(column, row))
                {
                    builder.Append(string.Format(ResourceStrings.LookupString(1965462277), (column + 1), (row + 1))).Append(separator);
                }
            }
        }
        builder.Append('\n');
        return builder.ToString();
    }
    /// <summary>
    /// Writes six fixed labels, each followed by the separator.
    /// </summary>
    public virtual string BuildHeader(string separator)
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder(1024);
        builder.Append(ResourceStrings.LookupString(1965462293)).Append(separator).Append(ResourceStrings.LookupString(1965462501)).Append(separator).Append(ResourceStrings.LookupString(1965462504)).Append(separator).Append(ResourceStrings.LookupString(1965462524)).Append(separator).Append(ResourceStrings.LookupString(1965462464)).Append(separator).Append(ResourceStrings.LookupString(1965462485)).Append(separator);
        return builder.ToString();
    }
    /// <summary>
    /// Optionally writes the coordinate header line, then the metadata fields, then every pixel
    /// divided by Scale in row-major order, each followed by the separator. AppendLine adds another
    /// line break after the header's own newline.
    /// </summary>
    public virtual string ToDelimitedText(bool includeHeader, string separator)
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder(1024);
        if (includeHeader)
        {
            builder.AppendLine(this.ToCoordinateList(separator));
        }
        builder.Append(this.BuildMetadata(separator));
        for (int row = 0; row < this.Height; row++)
        {
            for (int column = 0; column < this.Width; column++)
            {
                builder.Append(((this.Pixels[((row * this.width) + column)] / this.Scale)).ToString(ResourceStrings.LookupString(1965465351))).Append(separator);
            }
        }
        return builder.ToString();
    }
    /// <summary>
    /// Works like ToDelimitedText, but both the header and the values are restricted to masked
    /// pixels, in the same row-major order.
    /// </summary>
    public virtual string ToMaskedDelimitedText(bool includeHeader, string separator, BoolFrame mask)
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder(1024);
        if (includeHeader)
        {
            builder.AppendLine(this.ToMaskedCoordinateList(separator, mask));
        }
        builder.Append(this.BuildMetadata(separator));
        for (int row = 0; row < this.Height; row++)
        {
            for (int column = 0; column < this.Width; column++)
            {
                if (mask.GetPixel(column, row))
                {
                    builder.Append(((this.Pixels[((row * this.width) + column)] / this.Scale)).ToString(ResourceStrings.LookupString(1965465351))).Append(separator);
                }
            }
        }
        return builder.ToString();
    }
    /// <summary>
    /// Writes the timestamp as ticks, then height, width, scale, gain and delay, each followed by
    /// the separator.
    /// </summary>
    public virtual string BuildMetadata(string separator)
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder(1024);
        builder.Append(this.TimeStamp.Ticks).Append(separator).Append(this.Height).Append(separator).Append(this.Width).Append(separator).Append(this.Scale).Append(separator).Append(this.Gain).Append(separator).Append(this.Delay).Append(separator);
        return builder.ToString();
    }
    /// <summary>
    /// Builds a frame from comma-separated text. Blank or null text returns null. Fields 3 to 6
    /// hold the timestamp, scale, gain and delay, and pixel values start at field 7. Each value is
    /// multiplied by the scale and rounded: 1.236 at scale 100 gives 124.
    /// </summary>
    public static PixelFrame ParseFrame(string text, int rows, int columns)
    {
        if (((null == text) || (text.Trim().Length == 0)))
        {
            return null;
        }
        string[] fields = text.Split(new char[] {','});
        DateTime stamp = DateTime.Parse(fields[3]);
        double frameScale = double.Parse(fields[4]);
        int frameGain = int.Parse(fields[5]);
        int frameDelay = int.Parse(fields[6]);
        PixelFrame frame = new PixelFrame(columns, rows, stamp, frameGain, frameDelay);
        frame.SetScale(frameScale);
        for (int row = 0; row < rows; row++)
        {
            for (int column = 0; column < columns; column++)
            {
                frame.Pixels[((row * columns) + column)] = ((ushort) (((double.Parse(fields[((row * columns) + column) + 7]) * frameScale) + 0.5)));
            }
        }
        return frame;
    }
    /// <summary>
    /// Returns the smallest rectangle that contains every pixel strictly above threshold. The edges
    /// are inclusive, so pixels in columns 2 to 4 give X = 2 and Width = 3.
    /// </summary>
    public Rectangle GetBoundingBox(int threshold)
    {
        int left = int.MaxValue;
        int top = int.MaxValue;
        int right = int.MinValue;
        int bottom = int.MinValue;
        for (int row = 0; row < this.height; row++)
        {
            for (int column = 0; column < this.width; column++)
            {
                if (this.Pixels[((row * this.width) + column)] > threshold)
                {
                    if (row < top)
                    {
                        top = row;
                    }
                    if (row > bottom)
                    {
                        bottom = row;
                    }
                    if (column < left)
                    {
                        left = column;
                    }
                    if (column > right)
                    {
                        right = column;
                    }
                }
            }
        }
        return new Rectangle(left, top, ((right - left) + 1), ((bottom - top) + 1));
    }
    /// <summary>
    /// Zeroes the buffer in place, keeping the same array.
    /// </summary>
    public void ClearPixels()
    {
        System.Array.Clear(this.Pixels, 0, this.Pixels.Length);
    }
    /// <summary>
    /// Marks every pixel within Manhattan distance radius of a pixel at or above threshold, which
    /// forms a diamond shape, and zeroes everything else. Kept pixels keep their values. Radius 1
    /// keeps each seed pixel and its four direct neighbours, and radius 0 keeps only the seeds.
    /// </summary>
    public void Dilate(ushort threshold, int radius)
    {
        BoolFrame mask = new BoolFrame(this.Width, this.Height);
        for (int row = 0; row < this.Height; row++)
        {
            for (int column = 0; column < this.Width; column++)
            {
                if (this.Pixels[((row * this.width) + column)] >= threshold)
                {
                    int firstRow = System.Math.Max(0, (row - radius));
                    int lastRow = System.Math.Min((this.Height - 1), (row 
                         + radius));
                    int firstColumn = System.Math.Max(0, (column - radius));
                    int lastColumn = System.Math.Min((this.Width - 1), (column 
                         + radius));
                    for (int y = firstRow; y <= lastRow; y++)
                    {
                        for (int x = firstColumn; x <= lastColumn; x++)
                        {
                            if ((((System.Math.Abs((row - y)) + System.Math.Abs((column - x))) <= radius)))
                            {
                                mask.SetPixel(x, y, true);
                            }
                        }
                    }
                }
            }
        }
        this.ApplyMask(mask);
    }
    /// <summary>
    /// Builds a FrameBundle from the masked nonzero pixels. The index is their count. The primary
    /// value is their sum divided by Scale, and the secondary value is their mean divided by Scale,
    /// or 0 when there are none. The settings hold the masked centroid. For example, sum 300, count
    /// 3 and scale 10 give 30 and 10.
    /// </summary>
    public FrameBundle ComputeStatistics(BoolFrame mask)
    {
        FrameBundle bundle = new FrameBundle();
        int[] counts = this.GetMaskedCount(mask);
        bundle.SetIndex(counts[1]);
        bundle.SetPrimaryFrame(new Measurement(((double) counts[0] / this.Scale), this.Units));
        bundle.SetSecondaryFrame(new Measurement(((counts[1] > 0 ? ((double) counts[0] / this.Scale / counts[1]) : 0D)), this.Units));
        bundle.SetSettings(this.GetMaskedCentroid(mask));
        return bundle;
    }
    /// <summary>
    /// Flagged frames return null. Otherwise the cached bundle is returned, or it is computed and
    /// stored. CacheStatistics takes the same lock again, which works because Monitor locks are
    /// re-entrant. Nothing in this class clears entries when pixels change, so call ClearStatistics
    /// or CacheStatistics after editing pixels.
    /// </summary>
    public FrameBundle GetStatistics(BoolFrame mask)
    {
        if (this.IsFlagged())
        {
            return null;
        }
        FrameBundle bundle;
        lock (this.syncRoot)
        {
            bundle = (this.GetStatisticsCache().ContainsKey(mask)) ? this.GetStatisticsCache()[mask] : this.CacheStatistics(mask);
        }
        return bundle;
    }
    /// <summary>
    /// Always recomputes the statistics and stores or overwrites the entry for this mask. The
    /// computation runs outside the lock, and only the dictionary update is locked. Flagged frames
    /// store nothing and return null.
    /// </summary>
    public FrameBundle CacheStatistics(BoolFrame mask)
    {
        if (this.IsFlagged())
        {
            return null;
        }
        FrameBundle bundle = this.ComputeStatistics(mask);
        lock (this.syncRoot)
        {
            if (!this.GetStatisticsCache().ContainsKey(mask))
            {
                this.GetStatisticsCache().Add(mask, bundle);
            }
            else
            {
                this.GetStatisticsCache()[mask] = bundle;
            }
        }
        return bundle;
    }
    public void RemoveStatistics(BoolFrame mask)
    {
        lock (this.syncRoot)
        {
            this.GetStatisticsCache().Remove(mask);
        }
    }
    public void ClearStatistics()
    {
        lock (this.syncRoot)
        {
            this.GetStatisticsCache().Clear();
        }
    }
    /// <summary>
    /// Fills each masked pixel with the rounded mean of its unmasked 4-neighbours, or 8-neighbours
    /// when includeDiagonals is true. A masked pixel with no unmasked neighbour keeps its value.
    /// The result goes into a new array that replaces Pixels, so older references to the buffer no
    /// longer follow the frame.
    /// </summary>
    public void InpaintMasked(BoolFrame mask, bool includeDiagonals)
    {
        ushort[] result = new ushort[this.Pixels.Length];
        for (int column = 0; column < this.Width; column++)
        {
            for (int row = 0; row < this.Height; row++)
            {
                if (!mask.GetPixel(column, row))
                {
                    result[((row * this.width) + column)] = this.Pixels[((row * this.width) + column)];
                }
                else
                {
                    int sum = 0;
                    int count = 0;
                    if (((column - 1) >= 0) && !mask.GetPixel((column - 1), row))
                    {
                        sum += this.Pixels[((row * this.Width) + (column - 1))];
                        count++;
                    }
                    if (((row + 1) < this.Height) && !mask.GetPixel(column, (row + 1)))
                    {
                        sum += this.Pixels[(((row 
                             + 1) * this.Width) + column)];
                        count++;
                    }
                    if (((column + 1) < this.Width) && !mask.GetPixel((column 
                         + 1), row))
                    {
                        sum += this.Pixels[((row * this.Width) + (column 
                             + 1))];
                        count++;
                    }
                    if (((row - 1) >= 0) && !mask.GetPixel(column, (row - 1)))
                    {
                        sum += this.Pixels[(((row - 1) * this.Width) + column)];
                        count++;
                    }
                    if (includeDiagonals)
                    {
                        if ((((column - 1) >= 0) && ((row - 1) >= 0)) && !mask.GetPixel((column - 1), (row - 1)))
                        {
                            sum += this.Pixels[(((row - 1) * this.Width) + (column - 1))];
                            count++;
                        }
                        if ((((column - 1) >= 0) && ((row + 1) < this.Height)) && !mask.GetPixel((column - 1), (row 
                             + 1)))
                        {
                            sum += this.Pixels[(((row 
                                 + 1) * this.Width) + (column - 1))];
                            count++;
                        }
                        if ((((column + 1) < this.Width) && ((row - 1) >= 0)) && !mask.GetPixel((column 
                             + 1), (row - 1)))
                        {
                            sum += this.Pixels[(((row - 1) * this.Width) + (column 
                                 + 1))];
                            count++;
                        }
                        if ((((column + 1) < this.Width) && ((row + 1) < this.Height)) && !mask.GetPixel((column 
                             + 1), (row 
                             + 1)))
                        {
                            sum += this.Pixels[(((row 
                                 + 1) * this.Width) + (column 
                                 + 1))];
                            count++;
                        }
                    }
                    result[((row * this.width) + column)] = ((count > 0) ? ((ushort) (((sum / ((double) count)) + 0.5))) : this.Pixels[((row * this.width) + column)]);
                }
            }
        }
        this.Pixels = result;
    }
    /// <summary>
    /// Returns a clone in which every pixel becomes the mean of its existing 8-neighbours,
    /// excluding itself. Integer division truncates, so neighbours 10 and 11 give 10. Reads always
    /// come from this frame, so values written earlier do not affect later pixels.
    /// </summary>
    public PixelFrame BlurNeighbors()
    {
        PixelFrame result = (PixelFrame) Clone();
        for (int column = 0; column < this.Width; column++)
        {
            for (int row = 0; row < this.Height; row++)
            {
                int sum = 0;
                int count = 0;
                if (column - 1 >= 0 && row - 1 >= 0)
                {
                    sum += Pixels[(row - 1) * Width + (column - 1)];
                    count++;
                }
                if (column - 1 >= 0 && row + 1 < Height)
                {
                    sum += Pixels[(row + 1) * Width + (column - 1)];
                    count++;
                }
                if (column + 1 < Width && row - 1 >= 0)
                {
                    sum += Pixels[(row - 1) * Width + (column + 1)];
                    count++;
                }
                if (column + 1 < Width && row + 1 < Height)
                {
                    sum += Pixels[(row + 1) * Width + (column + 1)];
                    count++;
                }
                if (column - 1 >= 0)
                {
                    sum += Pixels[row * Width + (column - 1)];
                    count++;
                }
                if (row + 1 < Height)
                {
                    sum += Pixels[(row + 1) * Width + column];
                    count++;
                }
                if (column + 1 < Width)
                {
                    sum += Pixels[row * Width + (column + 1)];
                    count++;
                }
                if (row - 1 >= 0)
                {
                    sum += Pixels[(row - 1) * Width + column];
                    count++;
                }
                result.setData(column, row, (ushort) (sum / count));
            }
        }
        return result;
    }
}
