/*
 * Renders a two-dimensional frame of values into a Windows Forms panel through a Direct3D back
 * buffer, with zoom, aspect stretch, quarter-turn rotation, mirroring, optional blur and overlays
 * of per-cell values, center-of-gravity marks and a two-part percentage ratio. In drawFrame the
 * frame is optionally blurred and then scaled by Zoom.zoom into buf32 (w1 columns by h1 rows).
 * fillBufUnsafe maps buf32 through the palette into buf8 in the rotated and mirrored layout (w0 by
 * h0), the overlays are drawn into buf8, and drawOnSurface copies buf8 row by row into the locked
 * back buffer and presents it. resize must run after any change to zoom, aspect or a 90-degree
 * rotation, because it recomputes w1, h1, w0 and h0 and sets needToResize, which holds back
 * presenting until drawFrame has refilled the buffers. Calls from worker threads are marshalled to
 * the UI thread, and the lock object obj guards the sizes and buffers shared between those
 * threads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using CURRENT_DEVICE = Microsoft.DirectX.Direct3D.Device;
using System.Threading;


namespace MeXCore
{
    /// <summary>
    /// Each instance owns one Direct3D device bound to its output panel. The pixel buffers come
    /// from a static pool shared round-robin by all instances. Hiding the parent control disposes
    /// the device, and showing it again recreates the device through init.
    /// </summary>
    [Serializable]
    public class Painter2D : Painter,Manager2D
    {
        /// <summary>
        /// Number of slots in the static buffer pool. It is 0 until the static constructor sets
        /// MaxPainters to 2.
        /// </summary>
        private static int n = 0;
        /// <summary>
        /// Column and row capacity of every pooled buffer. The zoomed image must satisfy w1 &lt;=
        /// FRAME_WIDTH and h1 &lt;= FRAME_HEIGHT, because buf32 is indexed [row, column] within
        /// these bounds and buf8 holds four bytes per pixel of the same area.
        /// </summary>
        private static int FRAME_WIDTH = 3000;
        private static int FRAME_HEIGHT = 2000;
        /// <summary>
        /// Smallest and largest pixel font sizes that get a symbol table in symbs. adjustFontSize
        /// leaves perc between PERCENTAGE_DEFAULT and PERCENTAGE_MAX - 1, and drawPressureRatio
        /// uses PERCENTAGE_MAX itself only for its own call.
        /// </summary>
        private static int PERCENTAGE_DEFAULT = 4;
        private static int PERCENTAGE_MAX = 30;
        private static int[][,] buf32Pool;
        private static byte[][] buf8Pool;
        /// <summary>
        /// Round-robin cursor into the pool. setBuffers reads it modulo n and then increments it,
        /// so with n = 2 the third painter created gets the same buffers as the first.
        /// </summary>
        private static int cur_buf = 0;
        private static Object poolLocker = new Object();
        /// <summary>
        /// Nesting depth of resize. While it is above zero, form_Resize returns at once, so Resize
        /// events raised while resize is changing sizes do not start another fit.
        /// </summary>
        int callRedraw;
        /// <summary>
        /// Zoomed image size before rotation: buf32 uses w1 columns and h1 rows.
        /// </summary>
        int h1, w1;
        /// <summary>
        /// Displayed size after rotation. It equals w1 by h1 at 0 or 180 degrees and is swapped at
        /// 90 or 270; buf8 is laid out as h0 rows of w0 pixels.
        /// </summary>
        int w0, h0;
        /// <summary>
        /// Zoomed values that the palette turns into colors; fillBufUnsafe converts them into buf8.
        /// </summary>
        int[,] buf32;
        byte[] buf8;
        /// <summary>
        /// Set by init and resize, and cleared by drawFrame once the buffers match the new sizes.
        /// While it is set, drawOnSurface returns without touching the surface.
        /// </summary>
        bool needToResize;
        /// <summary>
        /// Lock shared by resize, drawFrame and drawOnSurface, so sizes and buffer contents do not
        /// change while another thread is reading them.
        /// </summary>
        Object obj = new Object();
        DrawOnSurfaceDelegate drawOnSurfaceDel;
        ChangeControlClientSizeDelegate changeControlClientSizeDel;
        /// <summary>
        /// Pending BeginInvoke of drawOnSurface. drawFrame ends it before queuing the next one, so
        /// at most one surface copy is outstanding.
        /// </summary>
        IAsyncResult asyncResult;
        CURRENT_DEVICE device_;
        PresentParameters present;
        /// <summary>
        /// Created signaled. drawFrame calls made off the UI thread wait on it at entry and set it
        /// at exit, so they run one at a time.
        /// </summary>
        AutoResetEvent evnt;
        GaussianBlur bGaussF;
        List<double[]> detectList;
        /// <summary>
        /// Symbol tables indexed by pixel font size; entries below PERCENTAGE_DEFAULT stay null.
        /// </summary>
        Symbol[][] symbs;
        int perc;
        /// <summary>
        /// Set by the DeviceLost event and cleared by DeviceReset. While it is set, drawOnSurface
        /// tries Reset instead of copying pixels.
        /// </summary>
        bool deviceLost;
        /// <summary>
        /// drawCenterOfGravity draws nothing while this is null.
        /// </summary>
        public CentersOfGravity centers;
        InitDelegate initDel;
        /// <summary>
        /// Last mouse position on output, used as the anchor for drag scrolling.
        /// </summary>
        int prevX, prevY;
        /// <summary>
        /// Reused target of the blur, reallocated only when the incoming frame size differs.
        /// </summary>
        Frame outputFrame;
        DisposeDelegate disposeDel;

        /// <summary>
        /// Allocates the first two pool slots. Each slot takes a 2000 by 3000 int array (24,000,000
        /// bytes) plus a 24,000,000-byte array, about 96 MB for both slots.
        /// </summary>
        static Painter2D()
        {
            MaxPainters = 2;
        }

        #region BufferPool
        /// <summary>
        /// Values of 0 or less are ignored. A positive value first advances the cursor one slot;
        /// for example n = 2 and cur_buf = 5 gives (1 + 1) % 2 = 0. Growing the pool replaces both
        /// pool arrays with fresh buffers for every slot. Shrinking keeps the larger arrays and
        /// only lowers n. Painters keep the buffer references they already hold.
        /// </summary>
        public static int MaxPainters
        {
            get { return n; }
            set
            {
                if (value > 0)
                {
                    if (n > 0)
                        cur_buf = (cur_buf % n + 1) % n;

                    if (n < value)
                    {
                        buf32Pool = new int[value][,];
                        buf8Pool = new byte[value][];

                        for (int i = 0; i < value; ++i)
                        {
                            buf32Pool[i] = new int[FRAME_HEIGHT, FRAME_WIDTH];
                            // Multiplication binds tighter than the shift, so this is (2000 *
                            // 3000) << 2 = 24,000,000 bytes, four per pixel.
                            buf8Pool[i] = new byte[FRAME_HEIGHT * FRAME_WIDTH << 2];
                        }
                    }
                    n = value;
                }
            }
        }

        /// <summary>
        /// The cursor is static and shared by painters that may be built on different threads,
        /// hence the lock. Math.Max avoids a modulo by zero when n is 0.
        /// </summary>
        private void setBuffers()
        {
            lock (poolLocker)
            {
                buf32 = buf32Pool[cur_buf % Math.Max(n, 1)];
                buf8 = buf8Pool[cur_buf % Math.Max(n, 1)];
                ++cur_buf;
            }
        }    //BufferPool
        #endregion


        #region MembersParameters

        public override int Dimension
        {
            get { return 2; }
        }
        //Parameters

        public DrawPreferences2D DrawPrefs
        {
            get { return (DrawPreferences2D)drawPrefs; }
        }

        #endregion


        /// <summary>
        /// Setup order matters. Buffers are taken first, and the output panel sits inside the
        /// auto-scrolling panel so a view larger than the panel scrolls. The symbol tables are
        /// built before init and fitToScreen, because fitToScreen reaches adjustFontSize through
        /// resize, and adjustFontSize reads symbs.
        /// </summary>
        public Painter2D(Control parentControl, ColorPalette palette, int frameWidth, int frameHeight)
            : base(parentControl, palette, frameWidth, frameHeight)
        {
            setBuffers();
            detectList = new List<double[]>();
            parentControl.Text = "2D View";
            panel.Dock = DockStyle.Fill;

            output = new Panel();
            panel.Controls.Add(output);
            panel.AutoScroll = true;
            output.Location = new Point(0, 0);
            output.Size = new Size(panel.Width, panel.Height);

            parentControl.Size = new Size(panel.Location.X + panel.Width,
                panel.Location.Y + panel.Height);

            drawOnSurfaceDel = drawOnSurface;
            changeControlClientSizeDel = changeControlClientSize;
            asyncResult = null;
            parentControl.Resize += new EventHandler(form_Resize);
            parentControl.VisibleChanged += new EventHandler(parentControl_VisibleChanged);
            output.MouseMove += new MouseEventHandler(output_MouseMove);
            output.MouseDown += new MouseEventHandler(output_MouseDown);
            output.MouseUp += new MouseEventHandler(output_MouseUp);
            evnt = new AutoResetEvent(true);
            obj = new Object();
            #region BlurConstruction
            bGaussF = new GaussianBlur();
            symbs = new Symbol[PERCENTAGE_MAX + 1][];
            // One Times New Roman table per pixel size from 4 to 30, each built by
            // Symbol.getSymbols over Symbol.alphabet.
            for (int i = PERCENTAGE_DEFAULT; i <= PERCENTAGE_MAX; ++i)
            {
                symbs[i] = new Symbol[11];
                Font font = new Font("Times New Roman", i, GraphicsUnit.Pixel);
                symbs[i] = Symbol.getSymbols(font, Symbol.alphabet);
            }
            #endregion
            init();
            fitToScreen();
        }

        /// <summary>
        /// Marshals itself onto the UI thread with Invoke and returns. A new device is created only
        /// when none exists or the old one is disposed; otherwise only the base state and
        /// detectList are reset.
        /// </summary>
        public override void init()
        {
            if (initDel == null)
                initDel = new InitDelegate(init);
            
            if (output.InvokeRequired)
            {
                output.Invoke(initDel);
                return;
            }

            base.init();
            detectList.Clear();
            if (device_ != null && !device_.Disposed) return;

            present = new PresentParameters();
            present.Windowed = true;
            present.SwapEffect = SwapEffect.Discard;
            present.BackBufferCount = 1;
            // The back buffer must be lockable, because drawOnSurface locks it to write pixels
            // directly.
            present.PresentFlag = PresentFlag.LockableBackBuffer;
            device_ = new CURRENT_DEVICE(0, DeviceType.Hardware, output, CreateFlags.SoftwareVertexProcessing, present);
            device_.RenderState.Lighting = false;
            device_.DeviceReset += new EventHandler(device_DeviceReset);
            device_.DeviceLost += new EventHandler(device_DeviceLost);
            // Holds back presenting until drawFrame fills the buffers for this device.
            needToResize = true;
            deviceLost = false;
        }

        void device_DeviceLost(object sender, EventArgs e)
        {
            deviceLost = true;
        }

        /// <summary>
        /// Clears the lost flag and repaints only if a frame has been shown. Device exceptions
        /// raised during that repaint are dropped, so they do not escape the event.
        /// </summary>
        void device_DeviceReset(object sender, EventArgs e)
        {
            try
            {
                deviceLost = false;
                if (currentFrame != null)
                {
                    redraw();
                }
            }
            catch (DeviceLostException)
            {
                //just ignore it
            }
            catch (DeviceNotResetException)
            {
                //just ignore it
            }
        }

        

        /// <summary>
        /// Hiding disposes the device, and showing calls init, which creates a new device because
        /// the old one is disposed.
        /// </summary>
        void parentControl_VisibleChanged(object sender, EventArgs e)
        {
            if (parentControl.Visible)
            {
                init();
            }
            else
            {
                Dispose();
            }
        }

        #region MouseHandling
        void output_MouseUp(object sender,MouseEventArgs e)
        {
            redraw();
        }

        /// <summary>
        /// Anchors the drag that output_MouseMove turns into scrolling.
        /// </summary>
        void output_MouseDown(object sender,MouseEventArgs e)
        {
            prevX = e.X;
            prevY = e.Y;
        }

        /// <summary>
        /// Drags the view with the left button. A WinForms AutoScrollPosition reads back negative
        /// but is set with positive offsets. Example: scrolled 100 px (p.X = -100), prevX = 50, e.X
        /// = 60 gives 100 - 60 + 50 = 90, so the content follows the cursor. The result is clamped
        /// to [0, scroll maximum].
        /// </summary>
        void output_MouseMove(object sender,MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;

            int poxX, poxY;
            Point p = panel.AutoScrollPosition;
            poxX = Math.Min(Math.Max(-p.X - e.X + prevX, 0), panel.HorizontalScroll.Maximum);
            poxY = Math.Min(Math.Max(-panel.AutoScrollPosition.Y - e.Y + prevY, 0), panel.VerticalScroll.Maximum);
            panel.AutoScrollPosition = new Point(poxX, poxY);
            prevX = e.X;
            prevY = e.Y;
            redraw();
        }
        #endregion
        /// <summary>
        /// Fits the zoom to the panel by taking the smaller of the two axis scales, with the frame
        /// axes swapped at 90 or 270 degrees. Example: panel 600 by 300, frame 30 by 20, aspects 1
        /// gives scaleW = 20, scaleH = 15, zoom 15. It resizes but does not redraw, so nothing is
        /// presented until the next drawFrame.
        /// </summary>
        private void form_Resize(object sender, EventArgs e)
        {
            if ( callRedraw>0)
                return;

            double scaleW;
            double scaleH;
            if (DrawPrefs.RotateDegree % 180 == 0)
            {
                scaleW = (double)panel.Width / frameWidth / DrawPrefs.AspectX;
                scaleH = (double)panel.Height / frameHeight / DrawPrefs.AspectY;
            }
            else
            {
                scaleW = (double)panel.Width / frameHeight / DrawPrefs.AspectY;
                scaleH = (double)panel.Height / frameWidth / DrawPrefs.AspectX;
            }

            DrawPrefs.ZoomCoef = Math.Min(scaleW, scaleH);
            resize();
            this.output.Location = new Point(
                Math.Max((panel.Width - this.output.Width) / 2, 0),
                Math.Max((panel.Height - this.output.Height) / 2, 0));
        }
       

        /// <summary>
        /// Example: zoom 20, aspects 1, frame 30 by 20 gives w1 = 600, h1 = 400. At 90 degrees that
        /// becomes w0 = 400, h0 = 600, and unitDrawWidth = 400 / 20 = 20 pixels per displayed cell,
        /// by integer division.
        /// </summary>
        private void resize()
        {
            ++callRedraw;
            int newWidth, newHeight;
            lock (obj)
            {
                needToResize = true;
                w1 = (int)(DrawPrefs.AspectX * DrawPrefs.ZoomCoef * frameWidth);
                h1 = (int)(DrawPrefs.AspectY * DrawPrefs.ZoomCoef * frameHeight);
                int unitDrawWidth=0;
                int unitDrawHeight=0;
                if (DrawPrefs.RotateDegree % 180 == 0)
                {
                    w0 = w1;
                    h0 = h1;
                    unitDrawWidth = w0 / frameWidth;
                    unitDrawHeight = h0 / frameHeight;
                }
                else
                {
                    w0 = h1;
                    h0 = w1;
                    unitDrawWidth = w0 / frameHeight;
                    unitDrawHeight = h0 / frameWidth;
                }
                newWidth = w0;
                newHeight = h0;
                adjustFontSize(unitDrawWidth, unitDrawHeight);
            }
            // This runs after the lock is released because it may Invoke onto the UI thread, and
            // drawOnSurface on that thread takes the same lock.
            changeControlClientSize(newWidth, newHeight);
            --callRedraw;
        }
        /// <summary>
        /// Picks the largest font size, 29 or below, for which two index-0 symbols plus one
        /// index-10 symbol fit within 1.05 times the cell width; this matches drawText's width
        /// estimate for a three-character label. Example: with unitDrawWidth = 20 the limit is 21
        /// pixels. Sizes are tried downward until the text fits or perc reaches PERCENTAGE_DEFAULT.
        /// </summary>
        private void adjustFontSize(int unitDrawWidth, int unitDrawHeight)
        {
            double coeff=1.05;
            perc = PERCENTAGE_MAX;
            Symbol a, b;
            do
            {
                --perc;
                a = symbs[perc][(0)];
                b = symbs[perc][(10)];
            }
            while (perc > PERCENTAGE_DEFAULT && a.getWidth() * 2 + b.getWidth() > coeff * unitDrawWidth);
        }
        /// <summary>
        /// Throws when the frame size differs from the size given to the constructor. Scaling,
        /// palette mapping and all overlays happen inside the obj lock. The surface copy happens
        /// afterwards, on the UI thread.
        /// </summary>
        protected override void drawFrame(Frame frm)
        {
            //don't delete      
            int sz = 14;  //sz of length
            Font f = new Font("Arial", sz);
            Symbol s = new Symbol(f, '0');
            if (frm.Width != frameWidth || frm.Height != frameHeight)
                throw new Exception("Wrong size of a frame in drawFrame!");

            // Serializes worker-thread calls. The event starts signaled, so the first call passes
            // straight through.
            if (output.InvokeRequired)
                evnt.WaitOne();

            if (DrawPrefs.UseBlur)
            {
                if (outputFrame == null
                    || outputFrame.Height != frm.Height
                    || outputFrame.Width != frm.Width)
                {
                    outputFrame = new Frame(frm.Height, frm.Width);
                }
                // Blurs into outputFrame, so the caller's frame is not modified.
                bGaussF.ubGaussSmoothing8u(frm, outputFrame, DrawPrefs.BlurCoefficient);
                frm = outputFrame;
            }
            lock (obj)
            {
                Zoom.zoom(frm, buf32, h1, w1, DrawPrefs.UseInterpolation);
                fillBufUnsafe();
                if (DrawPrefs.DrawText)
                {
                    drawPressure();
                }
                if (DrawPrefs.DrawCenterOfGravity)
                {
                    drawCenterOfGravity();
                }
                if (DrawPrefs.DrawPressureRatio)
                {
                    drawPressureRatio();
                }
                // The buffers now match the current sizes, so drawOnSurface may present them.
                needToResize = false;
            }

            if (output.InvokeRequired)
            {
                // Waits for the previous queued surface copy to finish, since the next one reads
                // the same buf8. If it failed, the event is released before rethrowing, so later
                // calls do not block forever.
                if (asyncResult != null)
                {
                    try { output.EndInvoke(asyncResult); }
                    catch (Exception e)
                    {
                        evnt.Set();
                        asyncResult = null;
                        throw e;
                    }
                }
                // w0 and h0 are passed as arguments, so the copy uses the sizes from this moment
                // even if resize runs before the UI thread gets to it.
                asyncResult = output.BeginInvoke(drawOnSurfaceDel, new object[] { w0, h0, buf8 });
            }
            else
            {
                drawOnSurface(w0, h0, buf8);
            }
            if (output.InvokeRequired)
                evnt.Set();
        }        

        /// <summary>
        /// Byte-by-byte form of fillBufUnsafe, with the same rotated and mirrored layout. It stores
        /// blue, green and red from the low three bytes of each palette color and writes 0 as the
        /// fourth byte.
        /// </summary>
        private void fillBuf()
        {
            ColorPalette c = DrawPrefs.Palette;
            if (DrawPrefs.DrawGrid)
            {
                // Grid marks are written into buf32 before the palette mapping, so they pick up
                // the auxiliary color; every second pixel along each line is marked.
                int argb = c.getValueForAuxiliaryColor();
                double dh = (double)h1 / frameHeight;

                for (double j = 0; j < h1; j += dh)
                {
                    int jj = (int)j;
                    for (int i = 0; i < w1; i += 2)
                    {
                        buf32[jj, i] = argb;
                    }
                }

                double dw = (double)w1 / frameWidth;

                for (double j = 0; j < h1; j += dw)
                {
                    int jj = (int)j;
                    for (int i = 0; i < h1; i += 2)
                    {
                        buf32[i, jj] = argb;
                    }
                }
            }
            if (!DrawPrefs.Flip)
            {
                if (DrawPrefs.RotateDegree == 0)
                {
                    for (int i = 0, cur = 0; i < h1; ++i)
                    {
                        for (int j = 0; j < w1; ++j, cur += 4)
                        {
                            int val = c.getArgbColor(buf32[i, j]);
                            buf8[cur] = (byte)(val & 0xff);
                            buf8[cur + 1] = (byte)((val >> 8) & 0xff);
                            buf8[cur + 2] = (byte)((val >> 16) & 0xff);
                            buf8[cur + 3] = (byte)(0);
                        }
                    }
                }
                else if (DrawPrefs.RotateDegree == 90)
                {
                    for (int i = 0, cur = 0; i < w1; ++i)
                    {
                        for (int j = h1 - 1; j >= 0; --j, cur += 4)
                        {
                            int val = c.getArgbColor(buf32[j, i]);
                            buf8[cur] = (byte)(val & 0xff);
                            buf8[cur + 1] = (byte)((val >> 8) & 0xff);
                            buf8[cur + 2] = (byte)((val >> 16) & 0xff);
                            buf8[cur + 3] = (byte)(0);
                        }
                    }
                }
                else if (DrawPrefs.RotateDegree == 180)
                {
                    for (int i = h1 - 1, cur = 0; i >= 0; --i)
                    {
                        for (int j = w1 - 1; j >= 0; --j, cur += 4)
                        {
                            int val = c.getArgbColor(buf32[i, j]);
                            buf8[cur] = (byte)(val & 0xff);
                            buf8[cur + 1] = (byte)((val >> 8) & 0xff);
                            buf8[cur + 2] = (byte)((val >> 16) & 0xff);
                            buf8[cur + 3] = (byte)(0);
                        }
                    }
                }
                else if (DrawPrefs.RotateDegree == 270)
                {
                    for (int i = w1 - 1, cur = 0; i >= 0; --i)
                    {
                        for (int j = 0; j < h1; ++j, cur += 4)
                        {
                            int val = c.getArgbColor(buf32[j, i]);
                            buf8[cur] = (byte)(val & 0xff);
                            buf8[cur + 1] = (byte)((val >> 8) & 0xff);
                            buf8[cur + 2] = (byte)((val >> 16) & 0xff);
                            buf8[cur + 3] = (byte)(0);
                        }
                    }
                }
            }
            else
            {
                if (DrawPrefs.RotateDegree == 0)
                {
                    for (int i = 0, cur = 0; i < h1; ++i)
                    {
                        for (int j = w1 - 1; j >= 0; --j, cur += 4)
                        {
                            int val = c.getArgbColor(buf32[i, j]);
                            buf8[cur] = (byte)(val & 0xff);
                            buf8[cur + 1] = (byte)((val >> 8) & 0xff);
                            buf8[cur + 2] = (byte)((val >> 16) & 0xff);
                            buf8[cur + 3] = (byte)(0);
                        }
                    }
                }
                else if (DrawPrefs.RotateDegree == 90)
                {
                    for (int i = w1 - 1, cur = 0; i >= 0; --i)
                    {
                        for (int j = h1 - 1; j >= 0; --j, cur += 4)
                        {
                            int val = c.getArgbColor(buf32[j, i]);
                            buf8[cur] = (byte)(val & 0xff);
                            buf8[cur + 1] = (byte)((val >> 8) & 0xff);
                            buf8[cur + 2] = (byte)((val >> 16) & 0xff);
                            buf8[cur + 3] = (byte)(0);
                        }
                    }
                }
                else if (DrawPrefs.RotateDegree == 180)
                {
                    for (int i = h1 - 1, cur = 0; i >= 0; --i)
                    {
                        for (int j = 0; j < w1; ++j, cur += 4)
                        {
                            int val = c.getArgbColor(buf32[i, j]);
                            buf8[cur] = (byte)(val & 0xff);
                            buf8[cur + 1] = (byte)((val >> 8) & 0xff);
                            buf8[cur + 2] = (byte)((val >> 16) & 0xff);
                            buf8[cur + 3] = (byte)(0);
                        }
                    }
                }
                else if (DrawPrefs.RotateDegree == 270)
                {
                    for (int i = 0, cur = 0; i < w1; ++i)
                    {
                        for (int j = 0; j < h1; ++j, cur += 4)
                        {
                            int val = c.getArgbColor(buf32[j, i]);
                            buf8[cur] = (byte)(val & 0xff);
                            buf8[cur + 1] = (byte)((val >> 8) & 0xff);
                            buf8[cur + 2] = (byte)((val >> 16) & 0xff);
                            buf8[cur + 3] = (byte)(0);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Grid lines are dotted on every third pixel at each cell boundary. Each pixel is then
        /// stored as one int through a pointer, so the low byte of the palette color lands first in
        /// memory and the fourth byte carries its top byte.
        /// </summary>
        private unsafe void fillBufUnsafe()
        {
            ColorPalette c = DrawPrefs.Palette;
            if (DrawPrefs.DrawGrid)
            {
                int argb = c.getValueForAuxiliaryColor();
                double dh = (double)h1 / frameHeight;
                for (double j = 0; j < h1; j += dh)
                {
                    int jj = (int)j;
                    for (int i = 0; i < w1; i += 3)
                    {
                        buf32[jj, i] = argb;
                    }
                }

                double dw = (double)w1 / frameWidth;
                for (double j = 0; j < w1; j += dw)
                {
                    int jj = (int)j;
                    for (int i = 0; i < h1; i += 3)
                    {
                        buf32[i, jj] = argb;
                    }
                }
            }
            // Pins buf8 so the garbage collector cannot move it while the raw int pointer is in
            // use.
            fixed (byte* bytes8 = buf8)
            {
                int* bufint8 = (int*)bytes8;
                if (!DrawPrefs.Flip)
                {
                    
                    if (DrawPrefs.RotateDegree == 0)
                    {
                        for (int i = 0, cur = 0; i < h1; ++i)
                        {
                            for (int j = 0; j < w1; ++j, cur += 1)
                            {
                                bufint8[cur] = c.getArgbColor(buf32[i, j]);
                            }
                        }
                    }
                    else if (DrawPrefs.RotateDegree == 90)
                    {
                        // Quarter turn clockwise. Example with w1 = 3, h1 = 2: output row 0 is
                        // buf32[1,0] then buf32[0,0], so each source column, read bottom to top,
                        // becomes an output row h1 pixels long.
                        for (int i = 0, cur = 0; i < w1; ++i)
                        {
                            for (int j = h1 - 1; j >= 0; --j, cur += 1)
                            {
                                bufint8[cur] = c.getArgbColor(buf32[j, i]);
                            }
                        }
                    }
                    else if (DrawPrefs.RotateDegree == 180)
                    {
                        for (int i = h1 - 1, cur = 0; i >= 0; --i)
                        {
                            for (int j = w1 - 1; j >= 0; --j, cur += 1)
                            {
                                bufint8[cur] = c.getArgbColor(buf32[i, j]);
                            }
                        }
                    }
                    else if (DrawPrefs.RotateDegree == 270)
                    {
                        // Quarter turn counterclockwise: the last source column becomes the first
                        // output row, read top to bottom.
                        for (int i = w1 - 1, cur = 0; i >= 0; --i)
                        {
                            for (int j = 0; j < h1; ++j, cur += 1)
                            {
                                bufint8[cur] = c.getArgbColor(buf32[j, i]);
                            }
                        }
                    }
                }
                else
                {
                    // Each mirrored branch is the matching unmirrored branch with the order
                    // reversed: along each output row at 0 and 180 degrees, and across the output
                    // rows at 90 and 270 degrees.
                    if (DrawPrefs.RotateDegree == 0)
                    {
                        for (int i = 0, cur = 0; i < h1; ++i)
                        {
                            for (int j = w1 - 1; j >= 0; --j, cur += 1)
                            {
                                bufint8[cur] = c.getArgbColor(buf32[i, j]);
                            }
                        }
                    }
                    else if (DrawPrefs.RotateDegree == 90)
                    {
                        for (int i = w1 - 1, cur = 0; i >= 0; --i)
                        {
                            for (int j = h1 - 1; j >= 0; --j, cur += 1)
                            {
                                bufint8[cur] = c.getArgbColor(buf32[j, i]);
                            }
                        }
                    }
                    else if (DrawPrefs.RotateDegree == 180)
                    {
                        for (int i = h1 - 1, cur = 0; i >= 0; --i)
                        {
                            for (int j = 0; j < w1; ++j, cur += 1)
                            {
                                bufint8[cur] = c.getArgbColor(buf32[i, j]);
                            }
                        }
                    }
                    else if (DrawPrefs.RotateDegree == 270)
                    {
                        for (int i = 0, cur = 0; i < w1; ++i)
                        {
                            for (int j = 0; j < h1; ++j, cur += 1)
                            {
                                bufint8[cur] = c.getArgbColor(buf32[j, i]);
                            }
                        }
                    }
                }
            }
        }
        //get coordinates in the output buffer fot given 
        // X,Y coordinates in the image
        private int getPlaneCoords(int x,int y)
        {
            // Returns -1 when RotateDegree is not 0, 90, 180 or 270. Example at 0 degrees with w1
            // = 600: (10, 2) maps to 10 + 2 * 600 = 1210, which callers multiply by 4 for byte
            // offset 4840. The reversed terms are written as h1 - y and w1 - x.
            int ans = -1;
            if (!DrawPrefs.Flip)
            {
                if (DrawPrefs.RotateDegree == 0)
                {
                    ans = x + y * w1;
                }
                else if (DrawPrefs.RotateDegree == 90)
                {
                    ans = h1 - y + x * h1;
                }
                else if (DrawPrefs.RotateDegree == 180)
                {
                    ans = w1 - x + (h1 - y) * w1;
                }
                else if (DrawPrefs.RotateDegree == 270)
                {
                    ans = y + (w1 - x) * h1;
                }
            }
            else
            {
                if (DrawPrefs.RotateDegree == 0)
                {
                    ans = w1 - x + y * w1;
                }
                else if (DrawPrefs.RotateDegree == 90)
                {
                    ans = h1 - y + (w1 - x) * h1;
                }
                else if (DrawPrefs.RotateDegree == 180)
                {
                    ans = x + (h1 - y) * w1;
                }
                else if (DrawPrefs.RotateDegree == 270)
                {
                    ans = y + x * h1;
                }
            }
            return ans;
        }

        /// <summary>
        /// Marks are drawn in unrotated image coordinates and placed into the rotated buf8 through
        /// getPlaneCoords. All four bytes of a marked pixel are set to zero.
        /// </summary>
        private void drawCenterOfGravity()
        {
            if (centers == null)
            {
                return;
            }
            double[] arr0 = centers.Current;

            // Centers come as a flat x, y list in frame units, scaled to zoomed pixels. Example: x
            // = 15 in a 30-wide frame with w1 = 600 lands at 300.
            for (int i = 0; i < arr0.Length / 2; ++i)
            {
                drawCircle((int)(arr0[i * 2] / currentFrame.Width * w1),
                    (int)(arr0[i * 2 + 1] / currentFrame.Height * h1),
                    DrawPrefs.BrushSize);
            }
            
            // With len = 1, each trail point becomes a 2 by 2 square covering x0 - 1 to x0 and y0
            // - 1 to y0, clipped to the image.
            int len = 1;

            // Covers at most TrackLength earlier positions, and fewer when CurrentPosition is
            // smaller than that.
            for (int time = Math.Max(0, centers.CurrentPosition - centers.TrackLength); 
                time < centers.CurrentPosition; ++time)
            {
                arr0 = centers.Items[time];
                for (int i = 0; i < arr0.Length / 2; ++i)
                {
                    int x0 = (int)(arr0[i * 2] / currentFrame.Width * w1);
                    int y0 = (int)(arr0[i * 2 + 1] / currentFrame.Height * h1);
                    int x_beg=Math.Max(0, x0 - len);
                    int x_fin = Math.Min(w1, x0 + len);
                    int y_beg=Math.Max(0, y0 - len);
                    int y_fin = Math.Min(h1, y0 + len);
                    for (int x = x_beg; x < x_fin; ++x)
                    {
                        for (int y = y_beg; y < y_fin; ++y)
                        {
                            int plCoords= getPlaneCoords(x, y) * 4 ;
                            buf8[plCoords] =
                            buf8[plCoords + 1] =
                            buf8[plCoords + 2] =
                            buf8[plCoords + 3] = (byte)(0);
                        }
                    }
                }
            }    
        }

        /// <summary>
        /// Fills a disc column by column, half-open on both axes. Example: radius 3 gives column x0
        /// - 3 a half-height of 0 (no pixels), while column x0 gets half-height 3 and fills y0 - 3
        /// through y0 + 2.
        /// </summary>
        private void drawCircle(int x0, int y0,int radius)
        {
            int x_beg = Math.Max(0, x0 - radius);
            int x_fin = Math.Min(w1, x0 + radius);
            for (int x = x_beg; x < x_fin; ++x)
            {
                double hh = Math.Sqrt(radius * radius - (x - x0) * (x - x0));
                int hr = (int)(hh + 0.5);
                int y_beg = Math.Max(0, y0 - hr);
                int y_fin = Math.Min(h1, y0 + hr);
                for (int y = y_beg; y < y_fin; ++y)
                {
                    int plCoords = getPlaneCoords(x, y) * 4;
                    buf8[plCoords] =
                    buf8[plCoords + 1] =
                    buf8[plCoords + 2] =
                    buf8[plCoords + 3] = (byte)(0);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread, marshalling itself there if needed. It centers output in the
        /// panel, or pins it at 0 when it is larger, so the scroll bars take over.
        /// </summary>
        private void changeControlClientSize(int newWidth, int newHeight)
        {
            if(output.InvokeRequired)
            {
                output.Invoke(changeControlClientSizeDel, newWidth, newHeight);
                return;
            }

            this.output.ClientSize =new Size(newWidth, newHeight);
            output.Location = new Point(
                Math.Max((panel.Width - output.Width) / 2, 0),
                Math.Max((panel.Height - output.Height)/2,0));
        }

        /// <summary>
        /// Runs on the UI thread. It presents nothing while needToResize is set, because buf8 may
        /// still have the old layout.
        /// </summary>
        private void drawOnSurface(int width1, int height1, byte[] buf)
        {
            int pitch;
            lock (obj)
            {
                if (needToResize)
                {
                    return;
                }
                lock (parentControl)
                {
                    if (!deviceLost)
                    {
                        #region DirectXPart
                        try
                        {
                            Surface backBuffer = device_.GetBackBuffer(0, 0, BackBufferType.Mono);
                            GraphicsStream gs = backBuffer.LockRectangle(LockFlags.Discard, out pitch);

                            // Surface rows can be wider than the image. Example: width1 = 600
                            // writes 2400 bytes per row, and with a pitch of 2560 it seeks 160
                            // bytes to reach the next row.
                            for (int y = 0; y < height1; ++y)
                            {
                                gs.Write(buf, y * width1 * 4, width1 * 4);
                                gs.Seek(pitch - width1 * 4, System.IO.SeekOrigin.Current);
                            }
                            gs.Close();
                            gs.Dispose();
                            backBuffer.UnlockRectangle();
                            backBuffer.Dispose();
                        }
                        catch (Exception)
                        {
                        }
                        // Copy failures are swallowed above, and Present still runs. A lost device
                        // is reset with the original present parameters, and if it is still lost
                        // the error is ignored until the next call.
                        try
                        {
                            device_.Present();
                        }
                        catch (DeviceLostException)
                        {
                            try
                            {
                                device_.Reset(new PresentParameters[] { present });
                            }
                            catch (DeviceLostException)
                            {
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        try
                        {
                            if (device_ != null && !device_.Disposed)
                                device_.Reset(new PresentParameters[] { present });
                        }
                        catch (DeviceLostException)
                        {
                            //just ignore it
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes each cell's value as text, centered in its displayed cell, directly into buf8 in
        /// display coordinates (w0 by h0). Each branch pairs a display position with the source
        /// cell for that rotation and mirroring.
        /// </summary>
        private void drawPressure()
        {
            int a = symbs[perc][(0)].getWidth();
            double incX;        //key width
            double incY;
            if (DrawPrefs.RotateDegree % 180 == 0)
            {
                incX = (double)w0 / frameWidth;
                incY = (double)h0 / frameHeight;
            }
            else
            {
                incX = (double)w0 / frameHeight;
                incY = (double)h0 / frameWidth;
            }
            // Shifts the text down by 5 percent of the cell height; for example, a 20-pixel cell
            // gives 1 pixel.
            int mapToPixelsLength = (int)(0.05 * incY);
            Random r0 = new Random();
            if (DrawPrefs.Flip)
            {
                if (DrawPrefs.RotateDegree == 0)
                {
                    for (int i = 0; i < frameHeight; ++i)
                    {
                        for (int j = 0; j < frameWidth; ++j)
                        {
                            // "#0.#" keeps at most one decimal and at least one integer digit, so
                            // 12.34 prints as "12.3" and 7 prints as "7".
                            drawText(buf8, w0, h0, (int)(j * incX), (int)(i * incY + mapToPixelsLength), (int)incX,
                                currentFrame.getData(i, (int)((frameWidth) - j - 1)).ToString("#0.#"));
                        }
                    }
                }
                else if (DrawPrefs.RotateDegree == 180)
                {
                    for (int i = 0; i < frameHeight; ++i)
                    {
                        for (int j = 0; j < frameWidth; ++j)
                        {
                            drawText(buf8, w0, h0, (int)(j * incX), (int)(i * incY + mapToPixelsLength), (int)incX,
                                currentFrame.getData((frameHeight) - i - 1, j).ToString("#0.#"));
                        }
                    }
                }
                else if (DrawPrefs.RotateDegree == 90)
                {
                    for (int i = 0; i < frameHeight; ++i)
                    {
                        for (int j = 0; j < frameWidth; ++j)
                        {
                            drawText(buf8, w0, h0, (int)(i * incX), (int)(j * incY + mapToPixelsLength), (int)incX,
                                currentFrame.getData((frameHeight) - i - 1, (frameWidth) - j - 1).ToString("#0.#"));
                        }
                    }
                }
                else if (DrawPrefs.RotateDegree == 270)
                {
                    for (int i = 0; i < frameHeight; ++i)
                    {
                        for (int j = 0; j < frameWidth; ++j)
                        {
                            drawText(buf8, w0, h0, (int)(i * incX), (int)(j * incY + mapToPixelsLength), (int)incX,
                                currentFrame.getData(i, j).ToString("#0.#"));
                        }
                    }
                }
            }
            else
            {
                if (DrawPrefs.RotateDegree == 0)
                {
                    for (int i = 0; i < frameHeight; ++i)
                    {
                        for (int j = 0; j < frameWidth; ++j)
                        {
                            drawText(buf8, w0, h0, (int)(j * incX), (int)(i * incY + mapToPixelsLength), (int)incX,
                             currentFrame.getData(i, j).ToString("#0.#"));
                        }
                    }
                }
                else if (DrawPrefs.RotateDegree == 180)
                {
                    for (int i = 0; i < frameHeight; ++i)
                    {
                        for (int j = 0; j < frameWidth; ++j)
                        {
                            drawText(buf8, w0, h0, (int)(j * incX), (int)(i * incY + mapToPixelsLength), (int)incX,
                            currentFrame.getData(frameHeight - i - 1, frameWidth - j - 1).ToString("#0.#"));
                        }
                    }
                }
                else if (DrawPrefs.RotateDegree == 90)
                {
                    for (int i = 0; i < frameHeight; ++i)
                    {
                        for (int j = 0; j < frameWidth; ++j)
                        {
                            drawText(buf8, w0, h0, (int)(i * incX), (int)(j * incY + mapToPixelsLength), (int)incX,
                            currentFrame.getData(frameHeight - i - 1, j).ToString("#0.#"));
                        }
                    }
                }
                else if (DrawPrefs.RotateDegree == 270)
                {
                    for (int i = 0; i < frameHeight; ++i)
                    {
                        for (int j = 0; j < frameWidth; ++j)
                        {
                            drawText(buf8, w0, h0, (int)(i * incX), (int)(j * incY + mapToPixelsLength), (int)incX,
                            currentFrame.getData(i, frameWidth - j - 1).ToString("#0.#"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows what percentage of the total pressure each of the two parts returned by
        /// getTotalPressure holds, using the largest font for this call only; the previous perc is
        /// restored at the end.
        /// </summary>
        public void drawPressureRatio()
        {
            double[] arr0 = currentFrame.getTotalPressure(DrawPrefs.SplitByHeight, DrawPrefs.SplitByWidth);
            int backup = perc;
            perc = PERCENTAGE_MAX;
            // Example: parts 30 and 10 give val = 25, so the left label reads "25%" and the right
            // "75%". A total of zero or less falls back to 50 and 50. Mirroring swaps the two
            // sides.
            int val = (arr0[0]+arr0[1])>0 ? (int)((100 * arr0[1]) / (arr0[0] + arr0[1])) : 50;
            if (DrawPrefs.Flip)
            {
                val = 100 - val;
            }

            // Both labels sit 30 pixels above the bottom edge: the right one starts 75 pixels from
            // the right edge, the left one 10 pixels from the left edge.
            drawText(buf8, w0, h0, w0 - (PERCENTAGE_MAX * 5 / 2), h0 - PERCENTAGE_MAX, PERCENTAGE_MAX,
                (100 - val).ToString() + "%");
            drawText(buf8, w0, h0, PERCENTAGE_MAX / 3, h0 - PERCENTAGE_MAX, PERCENTAGE_MAX,
                val.ToString() + "%");
            perc = backup;
        }

        /// <summary>
        /// Estimates the text width from the index-0 symbol, with the index-10 symbol counted once
        /// for three or more characters, and centers the text in rectWidth using that estimate.
        /// Each character is then advanced by its own width.
        /// </summary>
        private void drawText(byte[] buf, int width, int height, int x0, int y0, int rectWidth, string text)
        {
            int textWidth;
            if (text.Length >= 3)
                textWidth = (text.Length - 1) * symbs[perc][0].getWidth() +
                            +symbs[perc][10].getWidth();
            else
                textWidth = (int)(text.Length * symbs[perc][0].getWidth());
            // Example: "12.3" with symbol widths 8 and 4 gives 3 * 8 + 4 = 28, so in a 40-pixel
            // cell x0 moves right by 6. Text wider than the cell moves x0 left.
            x0 += (rectWidth - textWidth) / 2;
            for (int i = 0; i < text.Length; ++i)
            {
                int ind = Symbol.getAlphabetInd(text[i]);
                symbs[perc][ind].printSymbol(buf, width, height, x0, y0);
                x0 += symbs[perc][ind].getWidth();
            }
        }
        #region ViewAdjustment
        /// <summary>
        /// Each zoom step changes the size, so resize must run before redraw to rebuild the sizes
        /// and the font choice.
        /// </summary>
        public virtual double zoomInOneUnit()
        {
            DrawPrefs.ZoomCoef += DrawPrefs.ZoomMinUnit;
            resize();
            redraw();
            return DrawPrefs.ZoomCoef;
        }

        public virtual double zoomOutOneUnit()
        {
            DrawPrefs.ZoomCoef -= DrawPrefs.ZoomMinUnit;
            resize();
            redraw();
            return DrawPrefs.ZoomCoef;
        }

        public virtual double zoomByValue(double pct)
        {
            DrawPrefs.ZoomCoef = pct;
            resize();
            redraw();
            return DrawPrefs.ZoomCoef;
        }

        public virtual double rotateCWOneUnit()
        {
            // Example: 270 + 90 wraps to 0.
            DrawPrefs.RotateDegree = (DrawPrefs.RotateDegree + 90) % 360;
            resize();
            redraw();
            return 0.0;
        }

        public virtual double rotateCCWOneUnit()
        {
            // Adding 360 keeps the result non-negative: 0 becomes 270.
            DrawPrefs.RotateDegree = (DrawPrefs.RotateDegree + 360 - 90) % 360;
            resize();
            redraw();
            return 0.0;
        }

        public virtual double rotateByValue(int angleDegree)
        {
            resize();
            redraw();
            return 0.0;
        }

        /// <summary>
        /// The aspect factors stretch one axis in resize and in the fit calculations.
        /// </summary>
        public virtual double setAspectX(double aspectX)
        {
            DrawPrefs.AspectX = aspectX;
            resize();
            redraw();
            return DrawPrefs.AspectX;
        }

        public virtual double setAspectY(double aspectY)
        {
            DrawPrefs.AspectY = aspectY;
            resize();
            redraw();
            return DrawPrefs.AspectY;
        }

        /// <summary>
        /// At 90 or 270 degrees, toggling Flip alone reverses the output rows, which is a
        /// top-bottom mirror; turning the view by 180 degrees as well makes the net effect
        /// left-right. A 180-degree change keeps w0 and h0, so no resize is needed.
        /// </summary>
        public virtual void flipHorizontal()
        {
            DrawPrefs.Flip = !DrawPrefs.Flip;
            if (DrawPrefs.RotateDegree == 90 || DrawPrefs.RotateDegree == 270)
            {
                DrawPrefs.RotateDegree = (DrawPrefs.RotateDegree + 180) % 360;
            }
            redraw();
        }

        /// <summary>
        /// At 0 or 180 degrees, toggling Flip alone mirrors each row left to right, so adding 180
        /// degrees turns the net effect into a top-bottom mirror without changing the sizes.
        /// </summary>
        public virtual void flipVertical()
        {
            DrawPrefs.Flip = !DrawPrefs.Flip;
            if (DrawPrefs.RotateDegree == 0 || DrawPrefs.RotateDegree == 180)
            {
                DrawPrefs.RotateDegree = (DrawPrefs.RotateDegree + 180) % 360;
            }
            redraw();
        }
        /// <summary>
        /// Same fit as form_Resize, with the frame axes swapped unless the view is at 0 or 180
        /// degrees, but it also redraws.
        /// </summary>
        public void fitToScreen()
        {
            double scaleW;
            double scaleH;
            if (DrawPrefs.RotateDegree == 0 || DrawPrefs.RotateDegree == 180)
            {
                scaleW = (double)panel.Width / frameWidth / DrawPrefs.AspectX;
                scaleH = (double)panel.Height / frameHeight / DrawPrefs.AspectY;
            }
            else
            {
                scaleW = (double)panel.Width / frameHeight / DrawPrefs.AspectY;
                scaleH = (double)panel.Height / frameWidth / DrawPrefs.AspectX;
            }

            DrawPrefs.ZoomCoef = Math.Min(scaleW, scaleH);

            resize();
            redraw();
        }
        #endregion    

        /// <summary>
        /// Device disposal is marshalled onto the UI thread, where the device was created.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (disposeDel == null)
                disposeDel = new DisposeDelegate(Dispose);

            if (output.InvokeRequired)
            {
                output.Invoke(disposeDel);
                return;
            }

            device_.Dispose();
        }

        /// <summary>
        /// Signatures used to marshal these calls onto the UI thread through Invoke and
        /// BeginInvoke.
        /// </summary>
        private delegate void DisposeDelegate();
        private delegate void DrawOnSurfaceDelegate(int height1, int width1, byte[] buf);
        private delegate void ChangeControlClientSizeDelegate(int newHeight, int newWidth);
        private delegate void InitDelegate();
    }


}
