/*
 * A PixelFrame that also carries a FrameType and a frame-level scale. It can be built from raw
 * pixels, by averaging several PixelFrames, from a serialization record, as a copy, or by parsing
 * one comma-separated line whose columns are found by name. Serialization stores the base fields
 * first, then the type, the scale and the Info text. Header and metadata output put the type and
 * scale columns before the base columns, in the same order in both.
 */
using ZalreTro;
using System;
using System.Collections.Generic;
using System.Text;

[ClassId("AC28D902-D4D6-474d-9FFA-940F0D6D8752")]
[SerializationVersion(1)]
internal sealed class ScaledDataFrame : PixelFrame
{
    private FrameType frameType;

    /// <summary>
    /// Frame-level scale, kept apart from the pixel scale that the constructors pass to the base
    /// SetScale. GetScale returns this field.
    /// </summary>
    private double scale;

    /// <summary>
    /// The timestamp is always DateTime.Now. Parse replaces it afterwards with SetTimeStamp.
    /// </summary>
    public ScaledDataFrame(int width, int height, ushort[] pixels, double pixelScale, FrameType type, double scale, int gain, int delay)
        : base(width, height, pixels, DateTime.Now, gain, delay)
    {
        frameType = type;
        this.scale = scale;
        this.SetScale(pixelScale);
    }

    /// <summary>
    /// Reads the type and scale under the same keys GetObjectData writes. The stored Info text is
    /// not read back, because ToString rebuilds it from the fields.
    /// </summary>
    protected ScaledDataFrame(MxSerializationInfo info, MxSerializationType context)
        : base(info, context)
    {
        frameType = (FrameType)info.GetInt32(ResourceStrings.LookupString(1965464972));
        scale = info.GetDouble(ResourceStrings.LookupString(1965464977));
    }

    protected ScaledDataFrame(ScaledDataFrame other)
        : base(other)
    {
        frameType = other.frameType;
        scale = other.scale;
    }

    /// <summary>
    /// Sizes come from frames[0], so an empty array throws, and every frame is read over that width
    /// and height. Sums are kept in double so that many frames cannot overflow.
    /// </summary>
    internal ScaledDataFrame(PixelFrame[] frames, FrameType type, double scale, int gain, int delay)
        : base(frames[0].Width, frames[0].Height, System.DateTime.Now, gain, delay)
    {
        frameType = type;
        this.scale = scale;
        int count = frames.Length;
        double[] sums = new double[this.Height * this.Width];
        for (int i = 0; i < count; i++)
        {
            PixelFrame frame = frames[i];
            for (int row = 0; row < this.Height; row++)
            {
                for (int col = 0; col < this.Width; col++)
                {
                    sums[row * this.Width + col] += frame.getData(col, row);
                }
            }
        }
        for (int j = 0; j < Pixels.Length; j++)
        {
            // Rounds half up. For example, values 3 and 4 give 3.5 + 0.5 = 4, and values 3, 3 and
            // 4 give 3.33 + 0.5, which truncates to 3.
            Pixels[j] = (ushort)(sums[j] / count + 0.5);
        }
    }

    public FrameType GetFrameType()
    {
        return frameType;
    }

    public void SetFrameType(FrameType type)
    {
        frameType = type;
    }

    public double GetScale()
    {
        return scale;
    }

    public override string Info
    {
        get
        {
            return ToString();
        }
    }

    /// <summary>
    /// Any unit other than uS throws NotSupportedException before the base is updated.
    /// </summary>
    public override void SetUnits(BrisaVoDataUnits units)
    {
        if (units != BrisaVoDataUnits.uS && units != BrisaVoDataUnits.uS)
        {
            throw new NotSupportedException(ResourceStrings.LookupString(1965464987));
        }
        base.SetUnits(units);
    }

    /// <summary>
    /// The base record is written first. The type is stored as its int value so that the
    /// serialization constructor can cast it back.
    /// </summary>
    public override void GetObjectData(MxSerializationInfo info, MxSerializationType context)
    {
        base.GetObjectData(info, context);
        info.AddValue(ResourceStrings.LookupString(1965464972), (int)frameType);
        info.AddValue(ResourceStrings.LookupString(1965464977), scale);
        info.AddValue(ResourceStrings.LookupString(1965465168), Info);
    }

    /// <summary>
    /// Splits on bare commas, with no quoting. Every column is found by name in columns, so a
    /// missing name throws from the dictionary indexer. The type text is upper-cased and matched
    /// against five names. Anything else throws MxInvalidValueException. Numbers are parsed with
    /// the current culture.
    /// </summary>
    internal static ScaledDataFrame Parse(string line, Dictionary<string, int> columns)
    {
        string[] fields = line.Split(new char[] {
            ','
        });
        FrameType type;
        int index = columns[ResourceStrings.LookupString(1965465124)];
        string typeName = fields[index].ToUpper();
        if (typeName == ResourceStrings.LookupString(1965465041))
        {
            type = FrameType.BFIELD;
        }
        else if (typeName == ResourceStrings.LookupString(1965465036))
        {
            type = FrameType.BANK1;
        }
        else if (typeName == ResourceStrings.LookupString(1965465129))
        {
            type = FrameType.MEAS;
        }
        else if (typeName == ResourceStrings.LookupString(1965465149))
        {
            type = FrameType.REF;
        }
        else if (typeName == ResourceStrings.LookupString(1965465094))
        {
            type = FrameType.BANK2;
        }
        else
        {
            throw new MxInvalidValueException(ResourceStrings.LookupString(1965465099) + fields[index]);
        }

        index = columns[ResourceStrings.LookupString(1965465323)];
        double frameScale = double.Parse(fields[index]);
        index = columns[ResourceStrings.LookupString(1965465341)];
        DateTime timeStamp;
        // The field is parsed as a double and truncated to ticks. Any failure, including an
        // out-of-range tick count, yields DateTime.MinValue instead of aborting the parse.
        try
        {
            timeStamp = new DateTime((long)double.Parse(fields[index]));
        }
        catch (Exception)
        {
            timeStamp = DateTime.MinValue;
        }
        index = columns[ResourceStrings.LookupString(1965465293)];
        int height = int.Parse(fields[index]);
        index = columns[ResourceStrings.LookupString(1965465296)];
        int width = int.Parse(fields[index]);
        index = columns[ResourceStrings.LookupString(1965465252)];
        double pixelScale = double.Parse(fields[index]);
        index = columns[ResourceStrings.LookupString(1965465256)];
        int gain = int.Parse(fields[index]);
        index = columns[ResourceStrings.LookupString(1965465277)];
        int delay = int.Parse(fields[index]);
        // Reads height*width consecutive fields starting at the pixel column. Each is multiplied
        // by pixelScale and rounded half up. For example, "1.25" with pixelScale 2 gives 2.5 + 0.5
        // = 3.
        ushort[] pixels = new ushort[height * width];
        index = columns[ResourceStrings.LookupString(1965465217)];
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = (ushort)(double.Parse(fields[index + i]) * pixelScale + 0.5);
        }
        // The constructor stamps DateTime.Now, so SetTimeStamp must follow it to keep the parsed
        // time.
        ScaledDataFrame frame = new ScaledDataFrame(width, height, pixels, pixelScale, type, frameScale, gain, delay);
        frame.SetTimeStamp(timeStamp);
        return frame;
    }

    /// <summary>
    /// Maps each FrameType to its display name. RAW has a name here even though Parse does not
    /// accept it. Any value outside the six cases throws a bare Exception.
    /// </summary>
    internal static string FrameTypeToString(FrameType type)
    {
        switch (type)
        {
			case FrameType.RAW:
				{
					return ResourceStrings.LookupString(1965465237);
				}

			case FrameType.MEAS:
				{
					return ResourceStrings.LookupString(1965465246);
				}

			case FrameType.BANK1:
				{
					return ResourceStrings.LookupString(1965465442);
				}

			case FrameType.BANK2:
				{
					return ResourceStrings.LookupString(1965465463);
				}

			case FrameType.BFIELD:
				{
					return ResourceStrings.LookupString(1965465464);
				}

			case FrameType.REF:
				{
					return ResourceStrings.LookupString(1965465411);
				}

			default:
				{
					throw new Exception();
				}
        }
    }

    /// <summary>
    /// Builds the copy through the protected copy constructor, which copies the type and scale and
    /// leaves the pixels to the base copy constructor.
    /// </summary>
    public override IDataFrame Clone()
    {
        return new ScaledDataFrame(this);
    }

    public override string ToString()
    {
        // The format string receives four arguments, in this order: type name, gain, delay and
        // frame scale.
        string format = ResourceStrings.LookupString(1965465428);
        object[] args = new object[4];
        args[0] = FrameTypeToString(this.GetFrameType());
        args[1] = Gain;
        args[2] = Delay;
        args[3] = scale;
        return String.Format(format, args);
    }

    public override string BuildHeader(string separator)
    {
        StringBuilder builder;

        builder = new StringBuilder(ResourceStrings.LookupString(1965465394));
        // The second column name is the same key Parse uses to find the frame scale. The base
        // header columns follow it.
        builder.Append(separator).Append(ResourceStrings.LookupString(1965465323)).Append(separator).Append(base.BuildHeader(separator));
        return builder.ToString();
    }

    public override string BuildMetadata(string separator)
    {
        StringBuilder builder = new StringBuilder();
        // Writes the type name and then the scale, formatted with a looked-up format string,
        // matching the first two header columns. Base metadata follows.
        builder.Append(FrameTypeToString(this.GetFrameType())).Append(separator).Append(scale.ToString(ResourceStrings.LookupString(1965465351))).Append(separator);
        builder.Append(base.BuildMetadata(separator));
        return builder.ToString();
    }
}
