/*
 * Clips a Border's child to a rounded rectangle that follows the border's inner corner. The clip
 * is recomputed on every render, before the border draws. The Child setter saves each new child's
 * local Clip value and puts it back when that child is replaced.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace MelraLin.WpfFramework.Controls
{
    public sealed class ClippingBorder : Border
    {
        private readonly RectangleGeometry _clipRect = new RectangleGeometry();
        private object _oldClip;

        protected override void OnRender(DrawingContext dc)
        {
            OnApplyChildClip();
            base.OnRender(dc);
        }

        public override UIElement Child
        {
            get => base.Child;
            set
            {
                if (Child != value)
                {
                    // This puts the outgoing child's saved local Clip back in place. _oldClip was
                    // read with ReadLocalValue, so it may be DependencyProperty.UnsetValue, and
                    // restoring that clears the clip this class assigned.
                    Child?.SetValue(UIElement.ClipProperty, _oldClip);

                    if (value != null)
                    {
                        _oldClip = value.ReadLocalValue(UIElement.ClipProperty);
                    }
                    else
                    {
                        _oldClip = null;
                    }

                    base.Child = value;
                }
            }
        }

        private void OnApplyChildClip()
        {
            var child = Child;
            if (child != null)
            {
                // Only the top-left corner and the left thickness are used, for every corner. For
                // example, a CornerRadius.TopLeft of 10 and a left thickness of 4 give a radius of
                // 10 − 2 = 8, and the result is never below 0.
                _clipRect.RadiusX = _clipRect.RadiusY = Math.Max(0.0, CornerRadius.TopLeft - BorderThickness.Left * 0.5);
                _clipRect.Rect = new Rect(Child.RenderSize);
                child.Clip = _clipRect;
            }
        }
    }
}
