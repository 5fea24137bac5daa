/*
 * FrameMask is a grid of booleans laid out row by row like Frame's data, selecting which cells
 * Frame's sums, statistics, centre of gravity and filters use. A mask is built empty, from a
 * copied array, by thresholding a Frame, or from a rectangle. Masks are combined cell by cell with
 * And and Or, either into a new mask or in place. getMasks cuts a frame into halves or quarters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace ZalreTro {
    [SerializationGuid("3A4E350A-757A-4cd4-8617-373D383318C9")]
    [SerializationVersion(1)]
    public class FrameMask : IMxSerializable {
        protected bool[] data;
        protected int width;
        protected int height;
        public FrameMask(int width, int height) {
            this.width = width;
            this.height = height;
            data = new bool[height * width];
        }
        /// <summary>
        /// The given array is copied, so the mask never shares it.
        /// </summary>
        public FrameMask(int width, int height, bool[] data) : this(width, height) {
            this.data = new bool[height * width];
            Buffer.BlockCopy(data, 0, this.data, 0, Buffer.ByteLength(data));
        }
        /// <summary>
        /// A threshold of 1 selects every non-zero cell.
        /// </summary>
        public FrameMask(Frame frm) : this(frm, 1) { }
        /// <summary>
        /// Selects the cells whose raw value is at or above threshold.
        /// </summary>
        public FrameMask(Frame frm, ushort threshold) : this(frm.Width, frm.Height) {
            for (int i = 0; i < Height; i++)
                for (int j = 0; j < Width; j++) {
                    setMask(j, i, frm.getData(j, i) >= threshold);
                }
        }
        /// <summary>
        /// Marks every cell inside the rectangle. A rectangle reaching outside the mask throws
        /// through setMask's bounds check.
        /// </summary>
        public FrameMask(int width, int height, Rectangle r) : this(width, height) {
            for (int i = r.X; i < r.Right; i++)
                for (int j = r.Y; j < r.Bottom; j++) {
                    setMask(i, j, true);
                }
        }
        public FrameMask(FrameMask frm) : this(frm.Width, frm.Height, frm.data) { }
        protected FrameMask(MxSerializationInfo info, MxSerializationType type) {
            this.width = info.GetInt32("Width");
            this.height = info.GetInt32("Height");
            object o = info.GetValue("Data");
            // A rectangular array is copied byte for byte in memory order. A flat array is used
            // without copying.
            if (o is bool[,]) {
                data = new bool[height * width];
                Buffer.BlockCopy((bool[,])o, 0, data, 0, Buffer.ByteLength(data));
            } else data = (bool[])info.GetValue("Data");
        }

        public void invert() {
            for (int i = 0; i < data.Length; i++) data[i] = !data[i];
        }
        [Browsable(false)]
        public int Width {
            get { return width; }
        }
        [Browsable(false)]
        public int Height {
            get { return height; }
        }
        /// <summary>
        /// Coordinates outside the mask throw IndexOutOfRangeException, so a mask smaller than the
        /// frame fails in Frame's loops.
        /// </summary>
        public bool getMask(int x, int y) {
            if (x < 0 || x >= width || y < 0 || y >= height) throw new IndexOutOfRangeException();
            return data[y * width + x];
        }
        public void setMask(int x, int y, bool value) {
            if (x < 0 || x >= width || y < 0 || y >= height) throw new IndexOutOfRangeException();
            int idx = y * width + x;
            data[idx] = value;
        }
        public bool isEmpty() {
            foreach (bool b in data)
                if (b) return false;
            return true;
        }
        /// <summary>
        /// The values of fm are copied, not shared.
        /// </summary>
        public void setEqualTo(FrameMask fm) {
            // Width and height are taken from fm when the sizes differ, so the mask takes on
            // its size.
            if (Height != fm.Height || Width != fm.Width) {
                data = new bool[fm.Height * fm.Width];
                width = fm.Width;
                height = fm.Height;
            }
            Array.Copy(fm.data, data, Height * Width);
        }
        public virtual void GetObjectData(MxSerializationInfo info, MxSerializationType type) {
            info.AddValue("Width", Width);
            info.AddValue("Height", Height);
            info.AddValue("Data", data);
        }

        public void invert(Rectangle r) {
            int top = r.Top + r.Height;
            int bottom = r.Left + r.Width;
            for (int i = r.Top; i < top; i++)
                for (int j = r.Left; j < bottom; j++)
                    setMask(j, i, !data[i * width + j]);
        }

        /// <summary>
        /// The result takes m1's size, and m2 is read index by index, so both masks must be the
        /// same size.
        /// </summary>
        public static FrameMask And(FrameMask m1, FrameMask m2) {
            FrameMask retVal = new FrameMask(m1.Width, m1.Height);
            for (int i = 0; i < retVal.data.Length; i++)
                retVal.data[i] = m1.data[i] && m2.data[i];
            return retVal;
        }
        /// <summary>
        /// Changes this mask in place, keeping only the cells that m1 also selects.
        /// </summary>
        public void And(FrameMask m1) {
            for (int i = 0; i < data.Length; i++)
                data[i] = data[i] && m1.data[i];
        }
        public static FrameMask Or(FrameMask m1, FrameMask m2) {
            FrameMask retVal = new FrameMask(m1.Width, m1.Height);
            for (int i = 0; i < retVal.data.Length; i++)
                retVal.data[i] = m1.data[i] || m2.data[i];
            return retVal;
        }
        public void Or(FrameMask m1) {
            for (int i = 0; i < data.Length; i++)
                data[i] = data[i] || m1.data[i];
        }
        public virtual FrameMask applyOffsetAndCut(Point location, Size size) {
            // When the cut covers the whole mask, this same instance is returned rather than a
            // copy.
            if (location.X == 0 && location.Y == 0 && size.Width == Width && size.Height == Height) return this;
            if (location.Y < 0 || location.Y + size.Height > Height ||
                location.X < 0 || location.X + size.Width > Width)
                throw new MxWrongFrameSizeException(String.Format("Invalid size:{0}x{1} x={2} y={3} Height:Width={4}:{5}",
                    size.Height, size.Width, location.X, location.Y, this.Height, this.Width), null);

            FrameMask mask = new FrameMask(size.Width, size.Height);
            for (int i = 0; i < mask.Height; i++)
                for (int j = 0; j < mask.Width; j++)
                    mask.data[i * size.Width + j] = this.data[(location.Y + i) * width + (location.X + j)];
            return mask;
        }

        /// <summary>
        /// Each mask has the full width and height with one rectangle selected. splitAlongWidth
        /// alone gives top and bottom halves, splitAlongHeight alone gives left and right halves,
        /// and both give quarters in the order top-left, bottom-left, top-right, bottom-right.
        /// Sizes use integer halving, so width 5 gives halves of width 2 at x 0 and x 2, and column
        /// 4 lies in neither.
        /// </summary>
        public static FrameMask[] getMasks(int width, int height, bool splitAlongHeight, bool splitAlongWidth)
        {
            List<Rectangle> rs = new List<Rectangle>();
            if (splitAlongHeight && splitAlongWidth)
            {
                rs.Add(new Rectangle(0, 0, width / 2, height / 2));
                rs.Add(new Rectangle(0, height / 2, width / 2, height / 2));
                rs.Add(new Rectangle(width / 2, 0, width / 2, height / 2));
                rs.Add(new Rectangle(width / 2, height / 2, width / 2, height / 2));
            } else if (splitAlongWidth)
            {
                rs.Add(new Rectangle(0, 0, width, height / 2));
                rs.Add(new Rectangle(0, height / 2, width, height / 2));
            } else if (splitAlongHeight)
            {
                rs.Add(new Rectangle(0, 0, width / 2, height));
                rs.Add(new Rectangle(width / 2, 0, width / 2, height));
            } else
            {
                rs.Add(new Rectangle(0, 0, width, height));
            }
            FrameMask[] fm = new FrameMask[rs.Count];
            for (int i = 0; i < fm.Length; i++)
            {
                fm[i] = new FrameMask(width, height, rs[i]);
            }
            return fm;
        }
    }
}
