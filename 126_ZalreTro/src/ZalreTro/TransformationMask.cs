/*
 * Maps every pixel of a destination frame to a source pixel. It keeps one Point per destination
 * pixel in a row-major array indexed y * DestSize.Width + x, where (-1, -1) means the pixel has no
 * source. apply gathers a new frame from a source frame through this table, and applyReverse
 * scatters a frame back to the source positions. addTransformation, flip and
 * addTransformationBefore rewrite the table in place, and the CSV and XML forms list only mapped
 * entries. All index math depends on DestSize, so the array and DestSize must describe the same
 * grid.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections.Generic;

namespace ZalreTro
{
    /// <summary>
    /// This class represents array of coordinates that defines source position 
    /// for each point in new frame.
    /// </summary>
    /// <remarks>For example if applied to an image it described pixel-to-pixel interpolation.</remarks>
    [ClassId("E91EE9F9-11FE-4264-9576-23DE8BBDB837")]
    [SerializationVersion(1)]
    public class TransformationMask : IMxSerializable
    {
        /// <summary>
        /// Array that defines arrangement of output matrix.
        /// </summary>
        private Point[] transformationMask;
        /// <summary>
        /// Sentinel for "no source"; every check compares with Equals, so a real mapping to (-1,
        /// -1) cannot be stored.
        /// </summary>
        private static Point invalidPoint = new Point(-1, -1);

        private string lableName;

        #region Public properties

        public string Name
        {
            get
            {
                return lableName;
            }

            set
            {
                lableName = value;
            }
        }

        /// <summary>
        /// The setter does not resize the array, and the index math rereads the array with the new
        /// width. addTransformation relies on this when it swaps width and height for 90 and 270
        /// degrees.
        /// </summary>
        private Size destSize;

        public Size DestSize
        {
            get
            {
                return destSize;
            }

            set
            {
                this.destSize = value;
            }
        }
        #endregion

        #region Constructors

        public TransformationMask(Size destSize)
        {
            DestSize = destSize;

            // A zero width or height gives an empty array, and every entry starts as the sentinel,
            // so a new mask maps nothing.
            transformationMask = new Point[DestSize.Height * DestSize.Width];
            InitTransformation();
        }

        /// <summary>
        /// Initializes new instance of TransformationMask with specifie destination frame size. 
        /// </summary>
        /// <param name="destWidth">Width of the destination frame.</param>
        /// <param name="destHeight">Height of the destination frame.</param>
        public TransformationMask(int destWidth, int destHeight)
            : this(new Size(destWidth, destHeight))
        {
        }

        public TransformationMask(MxSerializationInfo info, MxSerializationType type)
        {
            DestSize = new Size(info.GetInt32("DestWidth"), info.GetInt32("DestHeight"));

            // Both formats use the key TransformationMask_bin: binary holds the Point array itself
            // and XML holds the strings from ToString. DestSize is set first because FromString
            // sizes and indexes the array from it.
            switch(type)
            {
                case MxSerializationType.Binary:
                    transformationMask = (Point[])info.GetValue("TransformationMask_bin");
                    break;
                case MxSerializationType.Xml:
                    FromString((string[])info.GetValue("TransformationMask_bin"));
                    break;
            }

            // Name is optional on read, so data without it loads with a null Name.
            if (info.ContainsName("Name"))
            {
                Name = info.GetString("Name");
            }
        }

        protected TransformationMask(TransformationMask tm)
            : this(tm.DestSize)
        {
            // The chained constructor has already allocated an array of the same size, so this
            // copies the entries element by element into the new array.
            Array.Copy(tm.transformationMask, transformationMask, tm.transformationMask.Length);
            Name = tm.Name;
        }

        #endregion

        #region Public methods

        private void InitTransformation()
        {
            for (int i = 0; i < transformationMask.Length; i++)
                transformationMask[i] = invalidPoint;
        }

        /// <summary>
        /// Creates transformation mask for testing purposes only.
        /// </summary>
        /// <param name="maskSize">Size of transformation mask (e.g.
        /// (width,height) or (500,500).</param>
        /// <returns>Transformation mask.</returns>
        public static TransformationMask getDemoMask(Size maskSize)
        {
            TransformationMask transform = new TransformationMask(maskSize);

            transform.setData(0, 0, invalidPoint);

            return transform;
        }

        private string[] ToString(Point[] points)
        {
            List<string> lst = new List<string>();

            int ind = 0;

            for (int y = 0; y < DestSize.Height; y++)
            {
                for (int x = 0; x < DestSize.Width; x++)
                {
                    if (!points[ind].Equals(invalidPoint))
                    {
                        // One string per mapped pixel: destination (3, 1) with source (7, 2)
                        // becomes "3; 1 - 7; 2", and unmapped pixels are left out and return as
                        // the sentinel in FromString.
                        lst.Add(string.Format("{0}; {1} - {2}; {3}", x, y, points[ind].X, points[ind].Y));
                    }

                    ind++;
                }
            }

            return lst.ToArray();
        }

        private void FromString(string[] strTransformationMask)
        {
            transformationMask = new Point[DestSize.Height * DestSize.Width];
            InitTransformation();

            string[] strPoints;
            int destX;
            int destY;
            int sourceX;
            int sourceY;
            int index;

            foreach(string s in strTransformationMask)
            {
                // Splitting on ';', '-', line breaks and spaces, then dropping empty parts, turns
                // "3; 1 - 7; 2" into 3, 1, 7 and 2: destination x and y, then source x and y.
                strPoints = s.Split(new char[]{';', '-', '\n', ' '}, StringSplitOptions.RemoveEmptyEntries);

                destY = int.Parse(strPoints[1]);
                destX = int.Parse(strPoints[0]);
                sourceY = int.Parse(strPoints[3]);
                sourceX = int.Parse(strPoints[2]);
                // With DestSize.Width 10, the example above lands at index 1 * 10 + 3 = 13.
                index = destY * DestSize.Width + destX;
                transformationMask[index] = new Point(sourceX, sourceY);
            }
        }

        public static TransformationMask loadFromCSV(string filename)
        {
            TransformationMask transform;

            using( TextReader reader = File.OpenText(filename) )
            {
                transform = loadFromCSV(reader);

                // The mask is named after the file, so "left.csv" gives the name left.
                transform.Name = Path.GetFileNameWithoutExtension(filename);
            }

            return transform;
        }

        public static TransformationMask loadFromCSV(Stream stream)
        {
            TransformationMask transform;

            // The reader is not disposed, so the caller's stream stays open and the caller must
            // close it.
            StreamReader sr = new StreamReader(stream);
            transform = loadFromCSV(sr);

            return transform;
        }

        private static TransformationMask loadFromCSV(TextReader reader)
        {
            // The first line holds width and height, and each later line holds x, y, sourceX and
            // sourceY. int.Parse accepts the spaces that saveToCSV writes after commas, but a
            // blank or short line throws, and an empty input makes readLine null.
            string readLine = reader.ReadLine();
            string[] strData = readLine.Split(new char[] { ',' });

            TransformationMask transform = new TransformationMask(int.Parse(strData[0]), int.Parse(strData[1]));

            while( (readLine=reader.ReadLine())!=null )
            {
                strData = readLine.Split(new char[] { ',' });

                transform.setData(int.Parse(strData[0]), int.Parse(strData[1]),
                    new Point(int.Parse(strData[2]), int.Parse(strData[3])));
            }

            return transform;
        }

        /// <summary>
        /// Writes the layout that loadFromCSV reads, listing only mapped pixels; Name is not
        /// written and is taken from the file name on load.
        /// </summary>
        public void saveToCSV(string filename)
        {

            using (TextWriter writer = File.CreateText(filename))
            {
                writer.WriteLine(string.Format("{0}, {1}", DestSize.Width, DestSize.Height));

                int y = 0;
                int ind = 0;

                for (; y < DestSize.Height; ++y)
                {
                    for (int x = 0; x < DestSize.Width; ++x)
                    {
                        if (!transformationMask[ind].Equals(invalidPoint))
                        {
                            writer.WriteLine("{0}, {1}, {2}, {3}", x, y, transformationMask[ind].X, transformationMask[ind].Y);
                        }

                        ind++;
                    }
                }
            }
        }

        /// <summary>
        /// True when no entry has a source, which includes a zero-sized mask.
        /// </summary>
        public bool IsEmpty()
        {
            foreach (Point pt in transformationMask)
            {
                if (!pt.Equals(invalidPoint))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Creates clone of TransformationMask.
        /// </summary>
        /// <returns>TransformationMask with the same content.</returns>
        public TransformationMask getCopy()
        {
            return new TransformationMask(this);
        }

        /// <summary>
        /// Defines source position for given pixel ib destination frame.
        /// </summary>
        /// <param name="x">X coordinate.</param>
        /// <param name="y">Y coordinate.</param>
        /// <param name="p">Source position.</param>
        public void setData(int x, int y, Point p)
        {
            // There is no bounds check per axis: an x past the width writes into the next row, and
            // only an index outside the array throws.
            transformationMask[y * DestSize.Width + x] = p;
        }

        /// <summary>
        /// The arguments are (y, x), the reverse of setData's (x, y).
        /// </summary>
        public Point getMask(int y, int x)
        {
            return transformationMask[y * DestSize.Width + x];
        }

        /// <summary>
        /// Transforms specified frame using transformations defined in this TransformationMask object.
        /// </summary>
        /// <param name="f">Frame to transform.</param>
        /// <returns>Transformation of specified frame.</returns>
        public IDataFrame apply(IDataFrame f)
        {
            // (!) We assume all dest points lay within frame
            int height = DestSize.Height;
            int width = DestSize.Width;

            PixelFrame dest;

            // A ScaledDataFrame keeps its scale values, frame type, gain, delay and time stamp in
            // a zero-filled frame, and any other frame becomes a plain PixelFrame.
            if (f is ScaledDataFrame)
            {
                ScaledDataFrame wf = (ScaledDataFrame)f;
                dest = new ScaledDataFrame(width, height, new ushort[width * height], wf.Scale,
                    wf.GetFrameType(), wf.GetScale(), f.Gain, f.Delay);
                dest.SetTimeStamp(wf.TimeStamp);
            }
            else
            {
                dest = new PixelFrame(width, height, f.TimeStamp, f.Gain, f.Delay);
            }

            for (int y = 0, ind = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    // Skips unmapped pixels and any source whose X or Y reaches the frame's width
                    // or height, which leaves those destination pixels as the new frame began; an
                    // entry (5, 3) on a 4-wide frame is skipped.
                    if (!transformationMask[ind].Equals(invalidPoint)
                        && transformationMask[ind].X < f.Width && 
                        transformationMask[ind].Y < f.Height)
                    {
                        dest.setData(x, y, f.getData(transformationMask[ind].X,
                            transformationMask[ind].Y));
                    }

                    ind++;
                }
            }

            return dest;
        }

        /// <summary>
        /// Reverse transformation (not all points can be found since
        /// mask size can be less). 
        /// </summary>
        public IDataFrame applyReverse(IDataFrame f)
        {
            // Writes each frame pixel to the source point its mask entry names; invalid (-1,-1)
            // entries and pixels outside the mask are skipped.
            PixelFrame df = new PixelFrame(f.Width, f.Height, f.TimeStamp, f.Gain, f.Delay);

            // The result has the input frame's size, and on each axis the loops stop at the
            // smaller of that size and DestSize.
            for (int x = 0; x < df.Width && x < DestSize.Width; ++x)
            {
                Point pt;

                for (int y = 0; y < df.Height && y < DestSize.Height; ++y)
                {
                    pt = transformationMask[y * DestSize.Width + x];

                    if (pt.Equals(invalidPoint))
                    {
                        continue;
                    }

                    df.setData(pt.X, pt.Y, f.getData(x,y));
                }
            }

            return df;
        }

        /// <summary>
        /// Builds transformation from given rectangle defining it as a "region of interest".
        /// </summary>
        /// <param name="source">"Region of interest".</param>
        public void addTransformation(System.Drawing.Rectangle source, System.Drawing.Point dest, int rotateDegree)
        {
            // Reads come from this snapshot, so entries rewritten earlier in this call never feed
            // later ones when the source and destination areas overlap.
            Point[] tm = (Point[])transformationMask.Clone();

            // Only 0, 90, 180 and 270 have a branch, so other multiples of 90 such as 360 or -90
            // pass this check and leave the mask unchanged.
            if (rotateDegree % 90 != 0)
            {
                throw new MxWrongRotationDegreeException("Can not use rotations different from 0,90,180,270 : "+rotateDegree+"deg",null);
            }

            if (rotateDegree == 0)
            {
                // At 0 degrees destination (dest.X + x, dest.Y + y) takes the old entry at
                // (source.Left + x, source.Top + y).
                for (int y = 0; y < source.Height; y++)
                {
                    for (int x = 0; x < source.Width; x++)
                    {
                        setData(dest.X + x, dest.Y + y,
                            tm[(y + source.Top) * DestSize.Width + (x + source.Left)]);
                    }
                }
            }
            else if (rotateDegree == 90)
            {
                Size oldDest = DestSize;
                // DestSize is swapped before writing so that setData indexes with the new width,
                // while reads use oldDest.Width; the element count stays the same.
                DestSize = new Size(DestSize.Height, DestSize.Width);

                for (int x = 0; x < source.Height; x++)
                {
                    for (int y = 0; y < source.Width; y++)
                    {
                        // The old entry at column y, row x goes to column x, row Width - 1 - y.
                        // For a 2-wide, 3-tall source and dest (0, 0), old (1, 0) lands at (0, 0)
                        // and old (0, 0) lands at (0, 1).
                        setData(dest.X + x, dest.Y + source.Width - y - 1,
                            tm[(x + source.Top) * oldDest.Width + (y + source.Left)]);
                    }
                }
            }
            else if (rotateDegree == 180)
            {
                for (int y = 0; y < source.Height; y++)
                {
                    for (int x = 0; x < source.Width; x++)
                    {
                        // Mirrors both axes: with a 3 by 2 source, old (0, 0) goes to (dest.X + 2,
                        // dest.Y + 1).
                        setData(dest.X + source.Width - x - 1, dest.Y + source.Height - y - 1,
                            tm[(y + source.Top) * DestSize.Width + (x + source.Left)]);
                    }
                }
            }
            else if (rotateDegree == 270)
            {
                Size oldDest = DestSize;
                DestSize = new Size(DestSize.Height, DestSize.Width);

                for (int x = 0; x < source.Height; x++)
                {
                    for (int y = 0; y < source.Width; y++)
                    {
                        // The old entry at column y, row x goes to column Height - 1 - x, row y,
                        // so with a 3-tall source old (0, 0) lands at (dest.X + 2, dest.Y).
                        setData(dest.X + source.Height - x - 1, dest.Y + y,
                            tm[(x + source.Top) * oldDest.Width + (y + source.Left)]);
                    }
                }
            }
        }

        public static TransformationMask getIdleTransformation(Size size)
        {
            TransformationMask tm = new TransformationMask(size);

            for (int x = 0; x < size.Width; x++)
            {
                for (int y = 0; y < size.Height; y++)
                {
                    // Each destination pixel maps to itself, so apply copies the top-left DestSize
                    // block of a frame unchanged.
                    tm.setData(x, y, new Point(x, y));
                }
            }

            return tm;
        }

        /// <summary>
        /// Composes two masks: each mapped entry p becomes transformation's entry at p, so applying
        /// the result equals applying transformation first and then this mask. Every p must lie
        /// inside transformation.DestSize; p = (2, 1) with width 4 reads index 6.
        /// </summary>
        public void addTransformationBefore(TransformationMask transformation)
        {
            for (int dx = 0; dx < DestSize.Width; dx++)
            {
                for (int dy = 0; dy < DestSize.Height; dy++)
                {
                    Point sourcePoint = transformationMask[dy * DestSize.Width + dx];

                    if (sourcePoint.Equals(invalidPoint))
                    {
                        continue;
                    }

                    transformationMask[dy * DestSize.Width + dx] = transformation.transformationMask[sourcePoint.Y * transformation.DestSize.Width + sourcePoint.X];
                }
            }
        }

        /// <summary>
        /// Flips TransformationMask either horizontaly
        /// or vertically.
        /// </summary>
        /// <param name="rect">ROI defining TransformationMask.</param>
        /// <param name="horiz">True if performs horizontal flip.
        /// False if performs vertical flip.</param>
        public void flip(Rectangle rect, bool horiz)
        {
            if (!horiz)
            {
                // When horiz is false, columns swap pairwise from the outside in, mirroring left
                // to right. For Left 0 and width 4, columns 0 and 3 trade places, then 1 and 2,
                // and an odd width leaves the middle column where it is.
                for (int x = rect.Left, xEnd = rect.Right - 1; x < xEnd; ++x, --xEnd)
                {
                    for (int y = rect.Top; y < rect.Bottom; ++y)
                    {
                        Point tmp = transformationMask[y * DestSize.Width + x];
                        transformationMask[y * DestSize.Width + x] = transformationMask[y * DestSize.Width + xEnd];
                        transformationMask[y * DestSize.Width + xEnd] = tmp;
                    }
                }
            }
            else
            {
                // When horiz is true, rows swap the same way, which mirrors the rectangle top to
                // bottom.
                for(int y = rect.Top, yEnd = rect.Bottom -1; y < yEnd; ++y, --yEnd)
                {
                    for(int x = rect.Left; x < rect.Right; ++x)
                    {
                        Point tmp = transformationMask[y * DestSize.Width + x];
                        transformationMask[y * DestSize.Width + x] = transformationMask[yEnd * DestSize.Width + x];
                        transformationMask[yEnd * DestSize.Width + x] = tmp;
                    }
                }
            }
        }

        #endregion

        #region IMxSerializable Members

        public void GetObjectData(MxSerializationInfo info, MxSerializationType type)
        {
            info.AddValue("DestHeight", DestSize.Height);
            info.AddValue("DestWidth", DestSize.Width);
            // Keys and formats must match the deserialization constructor; the binary case stores
            // the array reference, and Name is written even when it is null.
            switch (type)
            {
                case MxSerializationType.Binary:
                    info.AddValue("TransformationMask_bin", transformationMask);
                    break;
                case MxSerializationType.Xml:
                    info.AddValue("TransformationMask_bin", ToString(transformationMask));
                    break;
            }
            info.AddValue("Name", Name);
        }

        #endregion
    }
}
