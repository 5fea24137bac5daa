/*
 * Lets the user draw ink strokes with a stylus or the left mouse button on a Label whose content
 * is an InkPresenter. A DynamicRenderer plug-in draws stylus input live as it arrives. Each press
 * handler starts a fresh StylusPointCollection in the shared stylusPoints field, and move handlers
 * append to it. The release handler turns it into a Stroke, adds that to the presenter and clears
 * the field. Mouse handlers skip events promoted from a stylus, so one pen gesture is not
 * collected twice.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Input.StylusPlugIns;

namespace TelnoRen.Present.GUI.Drawing
{
    class InkControl : Label
    {
        InkPresenter ip;
        DynamicRenderer dr;
        /// <summary>
        /// Points of the stroke in progress; null between gestures, so move and up events without a
        /// preceding down are ignored.
        /// </summary>
        StylusPointCollection stylusPoints;
        
        public InkControl()
        {
            ip = new InkPresenter();
            this.Content = ip;

            dr = new DynamicRenderer();
            // Hooks the renderer's visual tree into the presenter so the live stylus ink appears
            // inside this control.
            ip.AttachVisuals(dr.RootVisual, dr.DrawingAttributes);
            this.StylusPlugIns.Add(dr);
        }

        protected override void OnStylusDown(StylusDownEventArgs e)
        {
            // Capture keeps move and up events arriving even after the pen leaves the control's
            // bounds.
            Stylus.Capture(this);
            stylusPoints = new StylusPointCollection();

            var pkts = e.GetStylusPoints(this, stylusPoints.Description);
            stylusPoints.Add(pkts);
        }

        protected override void OnStylusMove(StylusEventArgs e)
        {
            if (stylusPoints == null)
                return;

            var pkts = e.GetStylusPoints(this, stylusPoints.Description);
            stylusPoints.Add(pkts);
        }

        protected override void OnStylusUp(StylusEventArgs e)
        {
            if (stylusPoints == null)
                return;

            var pkts = e.GetStylusPoints(this, stylusPoints.Description);
            stylusPoints.Add(pkts);

            var stroke = new Stroke(stylusPoints);
            ip.Strokes.Add(stroke);

            stylusPoints = null;
            Stylus.Capture(null);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (e.StylusDevice != null)
                return;

            Mouse.Capture(this);
            stylusPoints = new StylusPointCollection();

            var p = e.GetPosition(this);
            stylusPoints.Add(new StylusPoint(p.X, p.Y));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.StylusDevice != null)
                return;

            if (e.LeftButton != MouseButtonState.Pressed || stylusPoints == null)
                return;

            var p = e.GetPosition(this);
            stylusPoints.Add(new StylusPoint(p.X, p.Y));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if (e.StylusDevice != null)
                return;

            if (stylusPoints == null)
                return;

            var p = e.GetPosition(this);
            stylusPoints.Add(new StylusPoint(p.X, p.Y));

            var stroke = new Stroke(stylusPoints);
            stroke.DrawingAttributes = dr.DrawingAttributes;
            ip.Strokes.Add(stroke);

            stylusPoints = null;
            Mouse.Capture(null);
        }

    }
}
