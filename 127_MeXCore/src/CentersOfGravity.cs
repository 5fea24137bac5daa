using System;
using System.Collections.Generic;

namespace MeXCore
{
    /// <summary>
    /// Centres of gravity of every frame of a session, one per part when each frame is cut into
    /// splitByHeight x splitByWidth parts (as Frame.getTotalPressure cuts it). A centre is given in
    /// cell units as x (column) then y (row), cell (r, c) counting at (c + 0.5, r + 0.5). Parts
    /// without pressure have no centre, so an item holds two numbers per loaded part.
    /// </summary>
    [Serializable]
    public class CentersOfGravity
    {
        private List<double[]> items;
        private int trackLength;
        private int currentPosition;

        public CentersOfGravity(SessionData session, int historyLength, int splitByHeight, int splitByWidth)
        {
            trackLength = historyLength;
            items = new List<double[]>();
            for (int k = 0; k < session.FramesCount; k++)
            {
                items.Add(compute(session.getFrame(k), splitByHeight, splitByWidth));
            }
        }

        private static double[] compute(Frame f, int splitByHeight, int splitByWidth)
        {
            List<double> result = new List<double>();
            if (f == null)
            {
                return result.ToArray();
            }
            for (int ph = 0; ph < splitByHeight; ph++)
            {
                for (int pw = 0; pw < splitByWidth; pw++)
                {
                    double sum = 0, sx = 0, sy = 0;
                    for (int i = f.Height * ph / splitByHeight; i < f.Height * (ph + 1) / splitByHeight; i++)
                    {
                        for (int j = f.Width * pw / splitByWidth; j < f.Width * (pw + 1) / splitByWidth; j++)
                        {
                            int v = f.getData(i, j);
                            sum += v;
                            sx += v * (j + 0.5);
                            sy += v * (i + 0.5);
                        }
                    }
                    if (sum > 0)
                    {
                        result.Add(sx / sum);
                        result.Add(sy / sum);
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Centres per frame, in session order.
        /// </summary>
        public List<double[]> Items
        {
            get { return items; }
        }

        /// <summary>
        /// Number of earlier frames whose centres make the track.
        /// </summary>
        public int TrackLength
        {
            get { return trackLength; }
            set { trackLength = value; }
        }

        public int CurrentPosition
        {
            get { return currentPosition; }
            set { currentPosition = value; }
        }

        /// <summary>
        /// Centres of the frame at CurrentPosition (none when it is outside the session).
        /// </summary>
        public double[] Current
        {
            get
            {
                if (currentPosition < 0 || currentPosition >= items.Count)
                {
                    return new double[0];
                }
                return items[currentPosition];
            }
        }
    }
}
