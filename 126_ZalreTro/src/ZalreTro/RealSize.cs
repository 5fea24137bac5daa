/*
 * A width and height pair of doubles, with custom serialization and a type converter that turns it
 * into and out of text such as "10, 10.1". The property setters drop values that are not positive,
 * while both constructors store whatever they receive. RealSizeConverter derives from
 * ExpandableObjectConverter, so property grids can show Width and Height as child rows. It parses
 * and formats with the invariant culture, so the text form is the same on every machine.
 */
using System;
using System.ComponentModel;

namespace ZalreTro
{
    /// <summary>
    /// Structure that represents size in real-world units (e.g. mm).
    /// Width and height should be always positive.
    /// </summary>
    [ClassId("30282BE8-7A18-4c28-95C5-AC6E473564A5")]
    [TypeConverter(typeof(RealSizeConverter))]
    [SerializationVersion(1)]
    public struct RealSize : IMxSerializable
    {
        /// <summary>
        /// Width of the rectangle.
        /// </summary>
        private double width;

        /// <summary>
        /// Height of the rectangle.
        /// </summary>
        private double height;
        
        #region Constructors

        public RealSize(double width, double height)
        {
            this.height = height;
            this.width = width;
        }

        /// <summary>
        /// Reads the keys that GetObjectData writes, so the two names must stay in step with it.
        /// </summary>
        private RealSize(MxSerializationInfo info, MxSerializationType type)
        {
            height = info.GetDouble("Height");
            width = info.GetDouble("Width");
        }

        #endregion

        #region Public properties

        [DisplayName("Width")]
        public double Width
        {
            get
            {
                return width;
            }

            set
            {
                // Zero or negative widths are ignored, so setting Width to -1 keeps the old value
                // and raises no error; Height behaves the same way.
                if (value > 0)
                {
                    width = value;
                }
            }
        }

        [DisplayName("Height")]
        public double Height
        {
            get
            {
                return height;
            }

            set
            {
                if (value > 0)
                {
                    height = value;
                }
            }
        }

        #endregion

        #region IMxSerializable Members

        public void GetObjectData(MxSerializationInfo info, MxSerializationType type)
        {
            info.AddValue("Height", Height);
            info.AddValue("Width", Width);
        }

        #endregion
    }

    public class RealSizeConverter : ExpandableObjectConverter
    {
        public RealSizeConverter()
        {
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if(sourceType==typeof(string))
            {
                return true;
            }
	
	        return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context ,System.Globalization.CultureInfo culture, object value)
        {
            object result;

            // Strings are parsed here; any other input goes to the base converter, which throws
            // NotSupportedException for types it cannot convert.
            if(value is string)
            {
                try
                {
                    string str = value as string;
                    // Only the first two parts are used, so "10, 20, 30" gives 10 by 20; parsing
                    // uses the invariant culture, not the culture argument.
                    string[] strData = str.Split(new char[]{','});
                    double width = double.Parse(strData[0], System.Globalization.CultureInfo.InvariantCulture);
                    double height = double.Parse(strData[1], System.Globalization.CultureInfo.InvariantCulture);
                    // Built through the constructor, so "0, -5" yields a RealSize with those
                    // values even though the setters would reject them.
                    result = new RealSize(width, height);
                }
                catch 
                {
                    // Any failure, such as a lone number (IndexOutOfRangeException) or non-numeric
                    // text (FormatException), is replaced by this ArgumentException, and the
                    // original exception is not kept.
                    throw new ArgumentException("Incorrect vector string : "+(string)value+" (should be two numbers separated by coma: e.g. 10, 10.1)");
                }
            }
            else
            {
                return base.ConvertFrom(context, culture, value);
            }

            return result;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if( destinationType == typeof(RealSize) )
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if(destinationType==typeof(string) && value is RealSize )
            {
                RealSize size=(RealSize)value;

                // The result uses the invariant culture, so ConvertFrom can read it back.
                return size.Width.ToString(System.Globalization.CultureInfo.InvariantCulture)+", "+size.Height.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            // Other values or destination types fall through to the base converter.
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
