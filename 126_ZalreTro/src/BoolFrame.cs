using ZalreTro;
using System;
using System.Collections.Generic;
using System.Drawing;

/// <summary>
/// This class represents a Boolean mask for other data frames.
/// It also provides methods for operations on such masks.
/// </summary>
[ClassId("3A4E350A-757A-4cd4-8617-373D383318C9")]
[SerializationVersion(1)]
internal sealed class BoolFrame : IMxSerializable
{
    /// <summary>
    /// Inner storage for Mask.
    /// </summary>
    protected bool[] pixels;

    /// <summary>
    /// The width of the frame 
    /// </summary>
    protected int width;

    /// <summary>
    /// The height of the frame 
    /// </summary>
    protected int height;

    /// <summary>
    /// Constructor for a frame with all the pixels in false state
    /// </summary>
    /// <param name="width">
    /// Frame width
    /// </param>
    /// <param name="height">
    /// Frame height
    /// </param>
    public BoolFrame(int width, int height)
    {
        this.width = width;
        this.height = height;
        // Storage is row-major: pixel (x, y) sits at y * width + x. For example, (2, 1) in a
        // 4-wide frame is index 6.
        pixels = new bool[height * width];
    }

    /// <summary>
    /// Constructor for a frame with any given values as the base for the
    /// frame.
    /// </summary>
    /// <param name="width">
    /// Frame width
    /// </param>
    /// <param name="height">
    /// Frame height
    /// </param>
    /// <param name="values">
    /// The given mask array
    /// </param>
    public BoolFrame(int width, int height, bool[] values)
        : this(width, height)
    {
        // This replaces the array built by the chained constructor. BlockCopy copies as many bytes
        // as values holds, so a longer array throws ArgumentException and a shorter one leaves the
        // tail false.
        pixels = new bool[height * width];
        Buffer.BlockCopy(values, 0, pixels, 0, Buffer.ByteLength(values));
    }

    /// <summary>
    /// Constructor for a frame with threshold from an IDataFrame
    /// </summary>
    /// <param name="frame">
    /// Original Measurement
    /// </param>
    public BoolFrame(PixelFrame frame) : this(frame, 1)
    {
    }

    /// <summary>
    /// Constructor for a frame with threshold from an IDataFrame
    /// </summary>
    /// <param name="frame">
    /// Original Measurement
    /// </param>
    /// <param name="threshold">
    /// Threshold
    /// </param>
    public BoolFrame(PixelFrame frame, ushort threshold)
        : this(frame.Width, frame.Height)
    {
        // A pixel is true when its sample is at or above the threshold. The one-argument
        // constructor passes 1, so every nonzero sample counts.
        for (int y = 0; y < GetHeight(); y++)
        {
            for (int x = 0; x < GetWidth(); x++)
            {
                SetPixel(x, y, (frame.getData(x, y) >= threshold));
            }
        }
    }

    /// <summary>
    /// Constructor for a frame with the given rectangle set to true and 
    /// the rest are initialized to false.
    /// </summary>
    /// <param name="width">
    /// Frame width
    /// </param>
    /// <param name="height">
    /// Frame height
    /// </param>
    /// <param name="region">
    /// Set to true
    /// </param>
    public BoolFrame(int width, int height, System.Drawing.Rectangle region) : this(width, height)
    {
        // The rectangle must lie wholly inside the frame, or SetPixel throws
        // IndexOutOfRangeException. An empty rectangle leaves the mask all false.
        for (int x = region.X; x < region.Right; x++) 
        {
            for (int y = region.Y; y < region.Bottom; y++) 
            {
                this.SetPixel(x, y, true);

            }
        }
    }

    /// <summary>
    /// Copy constructor
    /// </summary>
    /// <param name="other">
    /// Mask to be copied.
    /// </param>
    public BoolFrame(BoolFrame other) : this (other.GetWidth(), other.GetHeight(), other.pixels)
    {
    }

    /// <summary>
    /// Serialization constructor
    /// </summary>
    /// <param name="info">
    /// MxSerializationInfo
    /// </param>
    /// <param name="context">
    /// MxSerializationType
    /// </param>
    protected BoolFrame(MxSerializationInfo info, MxSerializationType context)
    {
        width = info.GetInt32(ResourceStrings.LookupString(1965461936));
        height = info.GetInt32(ResourceStrings.LookupString(1965461892));
        object data = info.GetValue(ResourceStrings.LookupString(1965462109));
        // A two-dimensional array is flattened in its memory order. Exactly width * height entries
        // are copied, and a smaller source throws ArgumentException.
        if (data is bool[,])
        {
            pixels = new bool[height * width];
            Buffer.BlockCopy((bool[,])data, 0, pixels, 0, Buffer.ByteLength(pixels));
        }
        else
        {
            pixels = (bool[])info.GetValue(ResourceStrings.LookupString(1965462109));
        }
    }

    /// <summary>
    /// Inverts the mask
    /// </summary>
    public void Invert()
    {
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = !pixels[i];
        }
    }

    public int GetWidth()
    {
        return width;
    }

    public int GetHeight()
    {
        return height;
    }

    public bool GetPixel(int x, int y)
    {
        // Without this check an x past the width would fall into the next row, e.g. (width, 0)
        // would read (0, 1).
        if (x < 0 || x >= width || y < 0 || y >= height)
        {
            throw new IndexOutOfRangeException();
        }
        return pixels[y*width+x];
    }

    public void SetPixel(int x, int y, bool value)
    {
        if (x < 0 || x >= width || y < 0 || y >= height)
        {
            throw new IndexOutOfRangeException();
        }
        int index = y * width + x;
        pixels[index] = value;
    }


    /// <summary>
    /// Checks if this mask is all in the false state
    /// </summary>
    /// <returns>
    /// True if its all false.
    /// </returns>
    public bool IsEmpty()
    {
        // A zero-sized mask has no true pixel and counts as empty.
        bool[] values = pixels;
        for (int i = 0; i < values.Length; i = i + 1)
        {
            if (values[i])
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Copy values from another mask
    /// </summary>
    /// <param name="other">
    /// Mask to be copied from
    /// </param>
    public void CopyFrom(BoolFrame other)
    {
        // When the sizes differ, this mask takes the other's size and drops its own data instead
        // of failing.
        if (GetHeight() != other.GetHeight() || GetWidth() != other.GetWidth())
        {
            pixels = new bool[other.GetHeight() * other.GetWidth()];
            width = other.GetWidth();
            height = other.GetHeight();
        }
        Array.Copy(other.pixels, pixels, this.GetHeight() * GetWidth());
    }

    /// <summary>
    /// Stores the mask for serialization
    /// </summary>
    /// <param name="info">
    /// MxSerializationInfo
    /// </param>
    /// <param name="context">
    /// MxSerializationType
    /// </param>
    public void GetObjectData(MxSerializationInfo info, MxSerializationType context)
    {
        info.AddValue(ResourceStrings.LookupString(1965461936), GetWidth());
        info.AddValue(ResourceStrings.LookupString(1965461892), GetHeight());
        info.AddValue(ResourceStrings.LookupString(1965462109), pixels);
    }

    /// <summary>
    /// Inverts the mask inside the region
    /// </summary>
    /// <param name="region">
    /// A <see cref="System.Drawing.Rectangle"/>
    /// </param>
    public void InvertRegion(System.Drawing.Rectangle region) {
        // The end bounds are computed from position plus size. Each cell in the region is flipped
        // in place, and the region must fit inside the frame.
        int bottom = region.Top + region.Height;
        int right = region.Left + region.Width;
        for (int y = region.Top; y < bottom; y++) 
        {
            for (int x = region.Left; x < right; x++) 
            {
                this.SetPixel(x, y, !(pixels[y * width + x]));
            }
        }
    }

    /// <summary>
    /// Logical AND operator for two masks
    /// </summary>
    /// <param name="first">
    /// Mask 1
    /// </param>
    /// <param name="second">
    /// Mask 2
    /// </param>
    /// <returns>
    /// first &amp; second
    /// </returns>
    public static BoolFrame And(BoolFrame first, BoolFrame second)
    {
        // Sizes must match exactly. Otherwise MxWrongFrameSizeException is thrown, listing the
        // second mask's size before the first's.
        if (first.GetWidth() != second.GetWidth() || first.GetHeight() != second.GetHeight())
        {
            throw new MxWrongFrameSizeException(String.Format(ResourceStrings.LookupString(1965462489),
                second.GetWidth(), second.GetHeight(),
                first.GetWidth(), first.GetHeight()));
        }

        // The result is a new mask, and both inputs stay unchanged.
        BoolFrame result = new BoolFrame(first.GetWidth(), first.GetHeight());
        for (int i = 0; i < result.pixels.Length; i++)
        {
            result.pixels[i] = (first.pixels[i] && second.pixels[i]);
        }

        return result;
    }

    /// <summary>
    /// Logical AND of this mask with another mask, stored in this mask
    /// </summary>
    /// <param name="other">
    /// Mask 2
    /// </param>
    public void AndWith(BoolFrame other)
    {
        // This is the in-place form: only this mask changes, and other is only read.
        if (other.GetWidth() != GetWidth() || other.GetHeight() != this.GetHeight())
        {
            throw new MxWrongFrameSizeException(String.Format(ResourceStrings.LookupString(1965462489),
                GetWidth(), this.GetHeight(),
                other.GetWidth(), other.GetHeight()));
        }

        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = (pixels[i] && other.pixels[i]);
        }
    }

    /// <summary>
    /// Logical OR operator for two masks
    /// </summary>
    /// <param name="first">
    /// Mask 1
    /// </param>
    /// <param name="second">
    /// Mask 2
    /// </param>
    /// <returns>
    /// first | second
    /// </returns>
    public static BoolFrame Or(BoolFrame first, BoolFrame second)
    {
        if (first.GetWidth() != second.GetWidth() || first.GetHeight() != second.GetHeight())
        {
            throw new MxWrongFrameSizeException(String.Format(ResourceStrings.LookupString(1965462638),
                second.GetWidth(), second.GetHeight(),
                first.GetWidth(), first.GetHeight()));
        }

        BoolFrame result = new BoolFrame(first.GetWidth(), first.GetHeight());
        for (int i = 0; i < result.pixels.Length; i++)
        {
            result.pixels[i] = (first.pixels[i] || second.pixels[i]);
        }

        return result;
    }

    /// <summary>
    /// Logical OR of this mask with another mask, stored in this mask
    /// </summary>
    /// <param name="other">
    /// Mask 2
    /// </param>
    public void OrWith(BoolFrame other)
    {
        if (other.GetWidth() != GetWidth() || other.GetHeight() != this.GetHeight())
        {
            throw new MxWrongFrameSizeException(String.Format(ResourceStrings.LookupString(1965462638),
                GetWidth(), this.GetHeight(),
                other.GetWidth(), other.GetHeight()));
        }

        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = (pixels[i] || other.pixels[i]);
        }
    }

    /// <summary>
    /// Takes a sub region of a mask
    /// </summary>
    /// <param name="offset">
    /// Top left corner of the region
    /// </param>
    /// <param name="size">
    /// The region's size
    /// </param>
    /// <returns>
    /// The region
    /// </returns>
    public BoolFrame Crop(System.Drawing.Point offset, System.Drawing.Size size) {
        // A full-frame crop returns this same instance, not a copy, so later changes to the result
        // also change this mask.
        if (offset.X == 0 && offset.Y == 0 && size.Width == GetWidth() && size.Height == 
            this.GetHeight()) {
            return this;
        }
        // The region is not clipped. Any part outside the frame throws MxWrongFrameSizeException.
        if (offset.Y < 0 || offset.Y + size.Height > this.GetHeight() || offset.X < 0 || offset.X + 
            size.Width > GetWidth()) {
            throw new MxWrongFrameSizeException(String.Format(ResourceStrings.LookupString(1965462368), 
                size.Height, size.Width, offset.X, offset.Y, this.GetHeight(), GetWidth()), null);
        }
        BoolFrame result = new BoolFrame(size.Width, size.Height);
        for (int y = 0; y < result.GetHeight(); y++) 
        {
            for (int x = 0; x < result.GetWidth(); x++) 
            {
                // With offset (1, 2) in a 5-wide mask, result pixel (0, 0) comes from index 2 * 5
                // + 1 = 11.
                result.pixels[y * size.Width + x] = pixels[(offset.Y + y) * width + (offset.X + x)];
            }
        }
        return result;
    }

    /// <summary>
    /// Splits a frame to 2 or 4 ROI
    /// </summary>
    /// <param name="width">
    /// Width
    /// </param>
    /// <param name="height">
    /// Height
    /// </param>
    /// <param name="horizontal">
    /// Horizontal
    /// </param>
    /// <param name="vertical">
    /// Vertical
    /// </param>
    /// <returns>
    /// The ROIs
    /// </returns>
    public static BoolFrame[] Split(int width, int height, bool horizontal, bool vertical) {
        // Every returned mask has the full width and height, with only its own region set to true.
        // Halving uses integer division, so with width 5 the halves cover columns 0-1 and 2-3, and
        // column 4 stays false in every mask.
        System.Collections.Generic.List<Rectangle> regions = 
            new System.Collections.Generic.List<Rectangle>();
        // The four-way order is top-left, bottom-left, top-right, bottom-right.
        if (horizontal && vertical != false) {
            regions.Add(new Rectangle(0, 0, width / 2, height / 2));
            regions.Add(new Rectangle(0, height / 2, width / 2, height / 2));
            regions.Add(new Rectangle(width / 2, 0, width / 2, height / 2));
            regions.Add(new Rectangle(width / 2, height / 2, width / 2, height / 2));
        }
        else if (vertical) {
            regions.Add(new Rectangle(0, 0, width, height / 2));
            regions.Add(new Rectangle(0, height / 2, width, height / 2));
        }
        else if (horizontal) {
            regions.Add(new Rectangle(0, 0, width / 2, height));
            regions.Add(new Rectangle(width / 2, 0, width / 2, height));
        }
        else {
            // With neither flag set, the result is a single all-true mask.
            regions.Add(new Rectangle(0, 0, width, height));
        }
        BoolFrame[] masks = new BoolFrame[regions.Count];
        for (int i = 0; i < masks.Length; i++) {
            masks[i] = new BoolFrame(width, height, regions[i]);
        }
        return masks;
    }
}
