using System;

namespace MeXCore
{
    /// <summary>
    /// One pressure image: Height rows by Width columns of sensor values, addressed as
    /// (row, column) and stored row by row.
    /// </summary>
    [Serializable]
    public class Frame
    {
        private int height;
        private int width;
        private int[] data;
        private int lowerBound;
        private int upperBound;
        private bool isServiceFrame;

        /// <summary>
        /// Empty frame (all values 0).
        /// </summary>
        public Frame(int height, int width)
        {
            if (height < 0 || width < 0)
            {
                throw new ArgumentOutOfRangeException("Negative frame size " + height + "x" + width);
            }
            this.height = height;
            this.width = width;
            data = new int[height * width];
        }

        /// <summary>
        /// Frame holding a copy of values given as [row, column].
        /// </summary>
        public Frame(int height, int width, int[,] values)
            : this(height, width)
        {
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    data[i * width + j] = values[i, j];
                }
            }
        }

        /// <summary>
        /// Decodes a frame from raw device bytes: height*width sensor values, row by row, starting
        /// at offset, each taking bytesPerSensor bytes. With littleEndian the first byte of a value
        /// is the least significant one. For example, with 2 bytes the pair 0x34 0x12 reads 0x1234
        /// little-endian and 0x3412 otherwise.
        /// </summary>
        public Frame(int height, int width, byte[] buffer, int offset, int bytesPerSensor, bool littleEndian)
            : this(height, width)
        {
            if (bytesPerSensor < 1 || bytesPerSensor > 4)
            {
                throw new ArgumentOutOfRangeException("bytesPerSensor", bytesPerSensor, "1 to 4 bytes per sensor are supported");
            }
            if (offset < 0 || buffer.Length - offset < data.Length * bytesPerSensor)
            {
                throw new ArgumentException("Buffer holds less than one frame of " + data.Length * bytesPerSensor
                    + " bytes at offset " + offset);
            }
            for (int k = 0, pos = offset; k < data.Length; k++, pos += bytesPerSensor)
            {
                int value = 0;
                for (int b = 0; b < bytesPerSensor; b++)
                {
                    int shift = littleEndian ? 8 * b : 8 * (bytesPerSensor - 1 - b);
                    value |= buffer[pos + b] << shift;
                }
                data[k] = value;
            }
        }

        /// <summary>
        /// Frame of zeros standing for a read that brought no full frame.
        /// </summary>
        public static Frame getServiceFrame(int height, int width)
        {
            Frame f = new Frame(height, width);
            f.isServiceFrame = true;
            return f;
        }

        public static Frame getEmptyFrame(int height, int width)
        {
            return new Frame(height, width);
        }

        public int Height
        {
            get { return height; }
        }

        public int Width
        {
            get { return width; }
        }

        /// <summary>
        /// True for frames made by getServiceFrame, which carry no measured data.
        /// </summary>
        public bool IsServiceFrame
        {
            get { return isServiceFrame; }
        }

        /// <summary>
        /// Lowest value of the display range.
        /// </summary>
        public int LowerBound
        {
            get { return lowerBound; }
            set { lowerBound = value; }
        }

        /// <summary>
        /// Highest value of the display range (0 when not set).
        /// </summary>
        public int UpperBound
        {
            get { return upperBound; }
            set { upperBound = value; }
        }

        public int getData(int row, int column)
        {
            checkCell(row, column);
            return data[row * width + column];
        }

        public void setData(int row, int column, int value)
        {
            checkCell(row, column);
            data[row * width + column] = value;
        }

        private void checkCell(int row, int column)
        {
            if (row < 0 || row >= height || column < 0 || column >= width)
            {
                throw new IndexOutOfRangeException("Cell (" + row + ", " + column + ") is outside the "
                    + height + "x" + width + " frame");
            }
        }

        public Frame cloneFrame()
        {
            Frame f = new Frame(height, width);
            Array.Copy(data, f.data, data.Length);
            f.lowerBound = lowerBound;
            f.upperBound = upperBound;
            f.isServiceFrame = isServiceFrame;
            return f;
        }

        /// <summary>
        /// Sums the values of each part when the frame is cut into splitByHeight x splitByWidth
        /// parts, listed row by row. Part p of n along an axis of length L covers L*p/n up to
        /// L*(p+1)/n. For example, split 1 x 2 gives the left and the right half.
        /// </summary>
        public double[] getTotalPressure(int splitByHeight, int splitByWidth)
        {
            if (splitByHeight < 1 || splitByWidth < 1)
            {
                throw new ArgumentOutOfRangeException("Frame must be split in at least one part each way");
            }
            double[] result = new double[splitByHeight * splitByWidth];
            for (int ph = 0; ph < splitByHeight; ph++)
            {
                for (int pw = 0; pw < splitByWidth; pw++)
                {
                    double sum = 0;
                    for (int i = height * ph / splitByHeight; i < height * (ph + 1) / splitByHeight; i++)
                    {
                        for (int j = width * pw / splitByWidth; j < width * (pw + 1) / splitByWidth; j++)
                        {
                            sum += data[i * width + j];
                        }
                    }
                    result[ph * splitByWidth + pw] = sum;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a new frame, mirrored left to right first when flip is set and then turned by
        /// degree (a multiple of 90, clockwise). At 90 and 270 the new frame is Width x Height.
        /// </summary>
        public Frame transformFrame(int degree, bool flip)
        {
            int deg = ((degree % 360) + 360) % 360;
            if (deg % 90 != 0)
            {
                throw new ArgumentOutOfRangeException("degree", degree, "Rotation must be a multiple of 90 degrees");
            }
            bool turned = deg == 90 || deg == 270;
            Frame result = new Frame(turned ? width : height, turned ? height : width);
            result.lowerBound = lowerBound;
            result.upperBound = upperBound;
            result.isServiceFrame = isServiceFrame;
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    // Column after the optional mirror.
                    int c = flip ? width - j - 1 : j;
                    int value = data[i * width + j];
                    switch (deg)
                    {
                        case 0:
                            result.setData(i, c, value);
                            break;
                        case 90:
                            result.setData(c, height - i - 1, value);
                            break;
                        case 180:
                            result.setData(height - i - 1, width - c - 1, value);
                            break;
                        case 270:
                            result.setData(width - c - 1, i, value);
                            break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Highest value in the frame (0 for an empty frame).
        /// </summary>
        public int getMaxValue()
        {
            int max = 0;
            for (int k = 0; k < data.Length; k++)
            {
                if (data[k] > max)
                {
                    max = data[k];
                }
            }
            return max;
        }
    }
}
