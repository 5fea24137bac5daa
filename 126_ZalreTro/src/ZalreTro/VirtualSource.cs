/*
 * A named, looping sequence of frames that a virtual device replays. init rewinds it, and
 * NextFrame returns a clone of the next frame, wrapping back to the first after the last. Frames
 * come from an array, from a flat ushort buffer cut into equal frames, or from serialized data
 * under Name and Data_bin.
 */
using System;
using System.Text;
using System.Drawing;

namespace ZalreTro
{
    /// <summary>
    /// Class that represents virtual device source.
    /// </summary>
    [ClassId("D06AF54D-EF99-42d1-9334-5CA0861EBAEB")]
    [SerializationVersion(1)]
    public class VirtualSource : IMxSerializable
    {
        private IDataFrame[] data;
        private int sourceInd;
        private string name;

        #region Public properties

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
            }
        }

        public IDataFrame[] Data
        {
	        get { return data;}
        }

        private void setData(IDataFrame[] value)
        {
            this.data = value;
        }
        #endregion

        #region Constructors

        public VirtualSource(String name, IDataFrame[] data)
        {
            Name = name;
            setData(data);
        }

        public VirtualSource(String name, Size frameSize, ushort[] data)
        {
            this.Name = name;
            int size = frameSize.Width * frameSize.Height;
            // Integer division drops a trailing partial frame, so 30 values with 12 per frame give
            // 2 frames and 6 unused values.
            int seqSize = data.Length / size;
            // Converts the pixel count to bytes, because Buffer.BlockCopy counts bytes and each
            // ushort is two bytes; a 4 by 3 frame is 12 pixels, or 24 bytes.
            size *= 2;
            PixelFrame[] df = new PixelFrame[seqSize];

            for (int f = 0; f < seqSize; f++)
            {
                ushort[] temp = new ushort[frameSize.Width * frameSize.Height];
                Buffer.BlockCopy(data, size * f, temp, 0, size);

                df[f] = new PixelFrame(frameSize.Width, frameSize.Height, temp, DateTime.Now, 1, 1);
            }

            setData(df);
        }

        protected VirtualSource(MxSerializationInfo info, MxSerializationType type)
        {
            this.Name = info.GetString("Name");
            setData((PixelFrame[])info.GetValue("Data_bin"));
        }

        protected VirtualSource(VirtualSource vs)
        {
            this.Name = vs.Name;
            if(vs.Data!= null)
            {
                setData(new PixelFrame[vs.Data.Length]);
                for (int i = 0; i < this.Data.Length; ++i)
                {
                    // Frames are cloned, so the copy holds separate frame objects; a null Data
                    // stays null.
                    this.Data[i] = (PixelFrame)vs.Data[i].Clone();
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Resets the source so that the next call of NextFrame returns the first frame.
        /// </summary>
        public void init()
        {
            sourceInd = 0;
        }

        internal PixelFrame NextFrame()
        {
            if (Data.Length == 0)
            {
                return null;
            }

            // Before the counter can overflow, it is reduced modulo the length, which keeps the
            // same position in the cycle.
            if (sourceInd == int.MaxValue)
            {
                sourceInd %= Data.Length;
            }

            // Cloning lets callers change the returned frame, as the noise step does, without
            // touching the stored one; with three frames the order is 0, 1, 2, 0 and so on.
            return (PixelFrame)Data[sourceInd++ % Data.Length].Clone();
        }

        public override string ToString()
        {
            return Name;
        }

        #endregion

        #region IMxSerializable Members

        public void GetObjectData(MxSerializationInfo info, MxSerializationType type)
        {
            info.AddValue("Name", Name);
            info.AddValue("Data_bin", Data);
        }

        #endregion

        public VirtualSource getCopy()
        {
            return new VirtualSource(this);
        }
    }
}
