using System;
using System.Drawing;
using System.Windows.Forms;

namespace MeXCore
{
    /// <summary>
    /// Base of the views that show frames. A painter puts a panel into its parent control and
    /// draws into output (the panel itself unless a painter puts its own control there). The
    /// session player calls draw with each frame; the painter redraws the last frame by itself
    /// when its view changes.
    /// </summary>
    public abstract class Painter : Manager0D, IDisposable
    {
        protected Control parentControl;
        protected Panel panel;
        protected Control output;
        protected int frameWidth;
        protected int frameHeight;
        protected Frame currentFrame;
        protected object drawPrefs;
        private bool isActive = true;
        private int redrawSuspended;
        private bool redrawPending;

        protected Painter(Control parentControl, ColorPalette palette, int frameWidth, int frameHeight)
        {
            this.parentControl = parentControl;
            this.frameWidth = frameWidth;
            this.frameHeight = frameHeight;

            panel = new Panel();
            panel.Location = new Point(0, 0);
            panel.Size = parentControl.ClientSize;
            parentControl.Controls.Add(panel);
            output = panel;

            // The preferences match the painter's dimension; painters below 2D have none.
            if (Dimension >= 3)
            {
                drawPrefs = new DrawPreferences3D();
            }
            else if (Dimension == 2)
            {
                drawPrefs = new DrawPreferences2D();
            }
            if (drawPrefs != null)
            {
                ((DrawPreferences2D)drawPrefs).Palette = palette;
            }
        }

        /// <summary>
        /// 0 for painters that show no image, 2 for flat and 3 for 3D views.
        /// </summary>
        public abstract int Dimension
        {
            get;
        }

        /// <summary>
        /// The painter's preferences (DrawPreferences2D or a subclass), null for painters below 2D.
        /// </summary>
        public object DrawPrefs
        {
            get { return drawPrefs; }
        }

        /// <summary>
        /// Inactive painters are skipped by the session player.
        /// </summary>
        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }

        /// <summary>
        /// Prepares the painter before a replay or recording.
        /// </summary>
        public virtual void init()
        {
        }

        /// <summary>
        /// Shows the frame and keeps it for later redraws.
        /// </summary>
        public void draw(Frame frm)
        {
            if (frm == null)
            {
                return;
            }
            currentFrame = frm;
            drawFrame(frm);
        }

        protected abstract void drawFrame(Frame frm);

        /// <summary>
        /// Draws the last frame again. While redraws are suspended it is only noted and done on
        /// resume.
        /// </summary>
        public void redraw()
        {
            if (currentFrame == null)
            {
                return;
            }
            lock (this)
            {
                if (redrawSuspended > 0)
                {
                    redrawPending = true;
                    return;
                }
            }
            drawFrame(currentFrame);
        }

        public void suspendRedrawIdle()
        {
            lock (this)
            {
                redrawSuspended++;
            }
        }

        public void resumeRedrawIdle()
        {
            bool doRedraw = false;
            lock (this)
            {
                if (redrawSuspended > 0)
                {
                    redrawSuspended--;
                }
                if (redrawSuspended == 0 && redrawPending)
                {
                    redrawPending = false;
                    doRedraw = true;
                }
            }
            if (doRedraw)
            {
                redraw();
            }
        }

        /// <summary>
        /// The control the painter shows in.
        /// </summary>
        public Control getControl()
        {
            return panel;
        }

        /// <summary>
        /// Opens the preferences in a settings window; each change is shown at once.
        /// </summary>
        public void editSettings()
        {
            if (drawPrefs == null)
            {
                return;
            }
            using (SettingsForm form = new SettingsForm(drawPrefs))
            {
                form.addPropertyValueChangedListener(delegate(object s, PropertyValueChangedEventArgs e) { redraw(); });
                form.ShowDialog(parentControl);
            }
            redraw();
        }

        /// <summary>
        /// Painters release their device resources in overrides.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
