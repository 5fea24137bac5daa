/*
 * Abstract base for video elements. It stores frame width, height and pixel format, plus an update
 * flag that starts true. Its UpdateFrame throws, so any subclass that receives frames must
 * override it.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.GUI
{
    public abstract class VideoElementBitmapBase : IVideoElement
    {
        #region Abstract Methods
        public abstract void Dispose();
        #endregion Abstract Methods

        public VideoElementBitmapBase()
        {
            DoUpdate = true;
        }

        #region Public Properties

        /// <summary>
        /// Virtual so that subclasses can add side effects to size changes, such as marking a
        /// buffer for rebuilding.
        /// </summary>
        public virtual int PixelHeight { get; set; }

        public virtual int PixelWidth { get; set; }

        public bool DoUpdate { get; set; }

        public VideoPixelFormat VideoPixelFormat { get; set; }
        #endregion Public Properties

        #region Public Methods

        public virtual void UpdateFrame(IVideoFramePtr frame)
        {
            throw new NotImplementedException();
        }

        #endregion Public Methods
    }
}
