/*
 * Holds one keyed pair of left/right values together with the art last rendered from them and the
 * host size that art was rendered for. A cache engine calls IsRenderRequired with the current host
 * size and, when it returns true, renders and stores the result through SetDrawing.
 */
using System;
using System.Windows;

namespace MotionCatalyst.Present.UserControls.DataBoxes.CacheEngine
{
    public class GenericDrawingGroupFrame<TKey,TValue>
    {
        public readonly TKey Key;
        public readonly TValue ValueLeft;
        public readonly TValue ValueRight;
        /// <summary>
        /// Size.Empty marks that no usable art is stored.
        /// </summary>
        private Size _visualHostDimensions = Size.Empty;

        public GenericDrawingGroupFrame(TKey key, TValue valueLeft, TValue valueRight)
        {
            Key = key;
            ValueLeft = valueLeft;
            ValueRight = valueRight;
            LastRenderTime = DateTime.MinValue;
        }

        public DateTime LastRenderTime { get; private set; }

        public FrameArt Art { get;  private set; }

        public bool IsRenderRequired(Size visualHostDimensions)
        {
            // True before any stored art and whenever the host has been resized, e.g. art cached
            // at 400x300 with the host now at 401x300.
            return _visualHostDimensions == Size.Empty || visualHostDimensions != _visualHostDimensions;
        }

        public void SetDrawing(FrameArt art, Size visualHostDimensions)
        {
            Art = art;
            if (art != null)
            {
                _visualHostDimensions = visualHostDimensions;
                LastRenderTime = DateTime.Now;
            }
            else
            {
                // Resetting on null art makes the next IsRenderRequired call return true, so the
                // frame is rendered again.
                _visualHostDimensions = Size.Empty;
                LastRenderTime = DateTime.MinValue;
            }
        }
    }
}
