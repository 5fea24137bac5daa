/*
 * Abstract base for bitmap-backed video elements: subclasses supply the size, frame clearing,
 * orientation and stretch settings, while this base turns rendering on at construction.
 */
using System;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.GUI
{
    /// <summary>
    /// UI element base that works with bitmaps
    /// </summary>
    public abstract class VideoElementBase : IVideoElement, IDisposable
    {

        protected VideoElementBase()
        {
            // This calls the subclass's override of the setter, which runs before the subclass
            // constructor body.
            RenderingEnabled = true;
        }

        public abstract int PixelHeight
        {
            get; set;
        }

        public abstract int PixelWidth
        {
            get; set;
        }

        public abstract void ClearFrame();

        /// <summary>
        /// The setter is protected, so only subclasses can change Flip, whereas outside callers can
        /// set Mirror.
        /// </summary>
        public abstract bool Flip { get; protected set; }
        public abstract bool Mirror { get; set; }
        public abstract double ImageStretchX { get; set; }
        public abstract double ImageStretchY { get; set; }
        public abstract bool RenderingEnabled { get; set; }

        /// <summary>
        /// Empty by default; subclasses override it to release what they hold.
        /// </summary>
        public virtual void Dispose()
        {
        }

    }
}
