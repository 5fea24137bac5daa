/*
 * A value type with six integer renderer statistics that ToString joins into one labelled line.
 */
using System;

namespace TelnoRen.Video.Interfaces
{
    /// <summary>
    /// Quality statistics reported by a video renderer.
    /// </summary>
    public struct VideoRendererQualityProperties
    {
        #region Fields

        public int AverageFrameRate;
        public int AverageSyncOffset;
        public int StdDevSyncOffset;
        public int FramesDrawn;
        public int FramesDropped;
        public int Jitter;

        #endregion

        #region Public methods

        /// <summary>
        /// Values are printed in field order, so a renderer drawing 25 frames per second gives a
        /// line beginning "AvgFrameRate: 25, AvgSyncOffset: ...".
        /// </summary>
        public override string ToString()
        {
            return 
                String.Format("AvgFrameRate: {0}, AvgSyncOffset: {1}, StdDevSyncOffset: {2}, FramesDrawn: {3}, FramesDropped: {4}, Jitter: {5}",
                    this.AverageFrameRate, this.AverageSyncOffset, this.StdDevSyncOffset, this.FramesDrawn, this.FramesDropped, this.Jitter);
        }
         
        #endregion
    }
}
