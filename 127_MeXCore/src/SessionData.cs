using System;
using System.Collections.Generic;

namespace MeXCore
{
    /// <summary>
    /// A recorded session: frames with their timestamps, in recording order. A slot may hold a
    /// null frame, which a reader adds when it stops. Every method locks the session itself, so a
    /// caller can hold the same lock over several calls while a reader keeps adding frames.
    /// </summary>
    [Serializable]
    public class SessionData
    {
        private string name;
        private SessionType type;
        private int framesHeight;
        private int framesWidth;
        private List<Frame> frames = new List<Frame>();
        private List<DateTime> timestamps = new List<DateTime>();

        public SessionData(string name, SessionType type, int framesHeight, int framesWidth)
        {
            this.name = name;
            this.type = type;
            this.framesHeight = framesHeight;
            this.framesWidth = framesWidth;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public SessionType Type
        {
            get { return type; }
            set { type = value; }
        }

        public int FramesCount
        {
            get
            {
                lock (this)
                {
                    return frames.Count;
                }
            }
        }

        public Frame getFrame(int index)
        {
            lock (this)
            {
                return frames[index];
            }
        }

        public DateTime getTimestamp(int index)
        {
            lock (this)
            {
                return timestamps[index];
            }
        }

        public void addFrame(Frame frame, DateTime timestamp)
        {
            lock (this)
            {
                frames.Add(frame);
                timestamps.Add(timestamp);
            }
        }

        public void insertFrame(int index, Frame frame, DateTime timestamp)
        {
            lock (this)
            {
                frames.Insert(index, frame);
                timestamps.Insert(index, timestamp);
            }
        }

        public void deleteFrame(int index)
        {
            lock (this)
            {
                frames.RemoveAt(index);
                timestamps.RemoveAt(index);
            }
        }

        /// <summary>
        /// Removes all frames; the name, type and frame size stay.
        /// </summary>
        public void clear()
        {
            lock (this)
            {
                frames.Clear();
                timestamps.Clear();
            }
        }

        /// <summary>
        /// Frame height given at creation, or else that of the first frame (0 if none).
        /// </summary>
        public int getFramesHeight()
        {
            if (framesHeight > 0)
            {
                return framesHeight;
            }
            Frame f = firstFrame();
            return f != null ? f.Height : 0;
        }

        public int getFramesWidth()
        {
            if (framesWidth > 0)
            {
                return framesWidth;
            }
            Frame f = firstFrame();
            return f != null ? f.Width : 0;
        }

        private Frame firstFrame()
        {
            lock (this)
            {
                foreach (Frame f in frames)
                {
                    if (f != null)
                    {
                        return f;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Highest value over all frames of the session.
        /// </summary>
        public int getMaxPressure()
        {
            lock (this)
            {
                int max = 0;
                foreach (Frame f in frames)
                {
                    if (f != null)
                    {
                        max = Math.Max(max, f.getMaxValue());
                    }
                }
                return max;
            }
        }
    }
}
