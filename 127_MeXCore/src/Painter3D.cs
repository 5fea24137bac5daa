using System;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using System.Drawing;
using System.Threading;

namespace MeXCore
{
    public class Painter3D : Painter, Manager3D, Manager2D, Manager1D, Manager0D
    {
        #region Class variables

        // sizes and coordinate settings for camara placement
        float width_3D, height_3D;
        // distance between grid points before aspect scaling
        float gridStep;
        private int rotateStep = 2;

        // X,Y,Z - position of the camera
        private Vector3 cam_coord_3D;
        // Up direction of the camera
        Vector3 vecXface;
        // Closest distance of the camera to the point to look at
        private float boundingRadius;
        // Farthest distance of the camera to the point to look at
        private float eyePosition;
        // Distance of the camera to the point to look at when zoom coefficient is 1
        private float initialCamDistance;
        // camera range parameters
        private float nearEyeRange;
        private float farEyeRange;
        // Field of view angle
        private float eyeRange;
        // Point to look at (middle)
        private Vector3 lookatPoint;


        // Working objects for drawing
        private VertexBuffer vertexBuffer;
        private int[] verIndex; // array of index for triangling graph
        private int[] verIndex2; // for grid index
        private IndexBuffer idx_buf;
        private IndexBuffer idx_buf2; // index array for grid drawing
        // Vertex that used to draw,
        private CustomVertex.PositionColored[] frameVertex;

        private Device device = null;
        private bool lost = false;  // Used to denote if device lost
        private PresentParameters ppData;

        // for gaussian blur
        private GaussianBlur gausBlur;

        // rotation step in degrees for one-unit rotation
        private int gaussRadius;
        // distance between vertices along x and y
        private float stepX;
        private float stepY;
        private IAsyncResult asyncResult = null;

        #endregion

        #region Public fields

        public bool drawInterpolated;

        #endregion

        // last mouse position
        private int oldX;
        private int oldY;

        private InitDelegate initDelegate;
        private DeviceResizingDelegate deviceResizingDelegate;
        private SetBufDelegate setBufDelegate;
        private Frame blurredFrame;
        private DrawOnDeviceDelegate drawOnDeviceDelegate;
        private DisposeDelegate disposeDelegate;

        #region Class properties

        override public int Dimension
        {
            get
            {
                return 3;
            }
        }

        public DrawPreferences3D DrawPrefs
        {
            get
            {
                return (DrawPreferences3D)this.drawPrefs;
            }
        }

        #endregion

        public Painter3D(Control parentControl,
                            ColorPalette palette,
                            int frameWidth,
                            int frameHeight) : base(parentControl, palette, frameWidth, frameHeight)
        {
            this.panel.Dock = DockStyle.Fill;

            asyncResult = null;

            DrawPrefs.Palette = palette;

            gridStep = 1;

            gaussRadius = 10;

            lookatPoint = new Vector3(0, 0, 0);
            vecXface = new Vector3(0, 0, -1);
            eyeRange = (float)(Math.PI / 3.0);

            cam_coord_3D = Vector3.Empty;

            device = null;

            parentControl.VisibleChanged += new EventHandler(form_VisibleChanged);

            panel.MouseMove += new MouseEventHandler(form_MouseMove);
            panel.MouseDown += new MouseEventHandler(panel_MouseDown);
            parentControl.MouseWheel += new MouseEventHandler(panel_MouseWheel);

            this.init();

            parentControl.Text = "3D View";
            gausBlur = new GaussianBlur();
        }

        private void form_VisibleChanged(object sender, EventArgs e)
        {
            if (parentControl.Visible)
            {
                this.init();
            }
            else
            {
                this.Dispose();
            }
        }

        private void panel_MouseWheel(object sender, MouseEventArgs e)
        {
            // Ctrl + mouse wheel to zoom
            if ((Control.ModifierKeys & Keys.Control) != Keys.Control)
                return;

            // Zoom one unit in or out depending on the wheel direction
            this.zoomByValue(this.DrawPrefs.ZoomCoef + this.DrawPrefs.ZoomMinUnit * Math.Sign(e.Delta));
        }

        #region Mouse handlers

        // Mouse left button pressed at the beginning
        private void panel_MouseDown(Object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                oldX = e.X;
                oldY = e.Y;
            }
        }

        #region Keyboard and form move handler

        private void form_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                rotateCameraXY(rotateStep * (oldX - e.X));
                rotateCameraZ(rotateStep * (oldY - e.Y));

                oldX = e.X;
                oldY = e.Y;
                this.redraw();
            }
        }        

        #endregion

        #endregion

        #region Drawing functions


        // Init the drawing buffers
        public override void init()
        {
            if (this.initDelegate == null)
            {
                this.initDelegate = new InitDelegate(this.init);
            }

            if (this.output.InvokeRequired)
            {
                this.output.Invoke(this.initDelegate);
                return;
            }

            base.init();

            if (this.device != null && !this.device.Disposed)
                return;

            ppData = new PresentParameters();
            ppData.Windowed = true;
            ppData.SwapEffect = SwapEffect.Copy;
            ppData.BackBufferCount = 1; 
            ppData.PresentFlag = PresentFlag.LockableBackBuffer;
            ppData.EnableAutoDepthStencil = true;
            ppData.AutoDepthStencilFormat = DepthFormat.D16;
            device = new Device(0, DeviceType.Hardware, output, CreateFlags.SoftwareVertexProcessing, ppData);

            device.DeviceResizing += new System.ComponentModel.CancelEventHandler(device_DeviceResizing);

            device.RenderState.FillMode = FillMode.Solid;
            device.RenderState.ShadeMode = ShadeMode.Gouraud;
            device.RenderState.CullMode = Cull.None;
            device.RenderState.ZBufferEnable = true;
            device.VertexFormat = CustomVertex.PositionColored.Format;
            device.RenderState.Lighting = false;
            device.DeviceLost += new EventHandler(device_DeviceLost);

            device.DeviceReset += new EventHandler(device_DeviceReset);

            lost = false;
        }

        private void device_DeviceReset(object sender, EventArgs e)
        {
            try
            {
                lost = false;

                if (this.currentFrame != null)
                {
                    redraw();
                }
            }
            catch (DeviceLostException)
            {
            }
            catch (DeviceNotResetException)
            {
            }
        }

        private void disposeBuffers()
        {
            if (this.vertexBuffer != null)
                this.vertexBuffer.Dispose();
            if (this.idx_buf != null)
                this.idx_buf.Dispose();
            if (this.idx_buf2 != null)
                this.idx_buf2.Dispose();
        }

        private void device_DeviceLost(object sender, EventArgs e)
        {
            this.disposeBuffers();

            lost = true;
        }

        private void device_DeviceResizing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.output.InvokeRequired)
            {
                if (this.deviceResizingDelegate == null)
                {
                    this.deviceResizingDelegate = device_DeviceResizing;
                }

                this.output.Invoke(this.deviceResizingDelegate, new object[] { sender, e });

                return;
            }

            if (panel.Width == 0 || panel.Height == 0)
            {
                panel.Dock = DockStyle.None;
            }
            else
            {
                panel.Dock = DockStyle.Fill;
            }

            lock (output)
            {
                device.RenderState.Lighting = false;
                device.RenderState.ShadeMode = ShadeMode.Gouraud;
                device.RenderState.CullMode = Cull.None;
                device.RenderState.ZBufferEnable = true;
                device.VertexFormat = CustomVertex.PositionColored.Format;

                if (vertexBuffer != null)
                    vertexBuffer.Dispose();

                if (this.currentFrame != null)
                {
                    this.redraw();
                    this.output.Update();
                }
            }
        }

        // Fill vertex buffer for drawing
        // 프레임에 해당하는 격자수만큼 점들을 계산한다.
        // 이 픽셀만큼 그리면 이미지를 만드는 단순한 구조
        // 면 요소만 만드는 구조이지, 그래프 적으로 데이터가 0이 드렁나가는 선 같은 것은 별로 필요하지 않음
        private void fillVertexBuffer(Frame frm)
        {
            // Vertex size based on frame size
            // BrisaVo have an option to set vertical to horizontal ratio
            // Here, take such option into consideration
            stepY = gridStep * (float)this.DrawPrefs.AspectY;
            stepX = gridStep * (float)this.DrawPrefs.AspectX;
            height_3D = frm.Height * stepY;
            width_3D = frm.Width * stepX;

            // The grid is padded by one vertex on every side, so a W x H frame gives (W+2)*(H+2)
            // vertices; e.g. 16 x 8 gives 18*10 = 180. The padding ring never gets frame data and
            // stays at Z = 0.
            frameVertex = new CustomVertex.PositionColored[(frm.Height + 2) * (frm.Width + 2)];
            for (int i = 0, index = 0; i < frm.Height + 2; i++)
            {
                for (int j = 0; j < frm.Width + 2; j++)
                {
                    // coordinate of a vertex
                    frameVertex[index].X = (j - frm.Width / 2f) * stepX;
                    frameVertex[index].Y = (i - frm.Height / 2f) * stepY;

                    // Default color value since color judgement will be done at drawing
                    frameVertex[index].Color = Color.White.ToArgb();

                    index++;
                }
            }

            // triangle strip array

            verIndex = new int[(frm.Height + 1) * (frm.Width + 2) * 2];
            for (int i = 0, index = 0; i < frm.Height + 1; i++)
            {
                // actually we go thorugh y-1 column
                for (int j = 0; j < frm.Width + 2; j++)
                {
                    // Row i and row i+1 alternate, and each row pair runs opposite to the one
                    // before, so one strip zig-zags down the rows; the jump between row pairs
                    // produces degenerate triangles rather than a separate draw call.
                    int col = (i % 2 == 0) ? j : frm.Width + 1 - j;
                    verIndex[index] = i * (frm.Width + 2) + col;
                    verIndex[index + 1] = (i + 1) * (frm.Width + 2) + col;
                    index += 2;
                }
            }

            // Build grid index array
            verIndex2 = new int[frameVertex.Length * 2];
            for (int i = 0, index = 0; i < frm.Height + 2; i++)
            {
                // Rows alternate direction, so the end of one row joins the start of the next
                // without a long diagonal line back across the mesh.
                if (i % 2 == 0)
                {
                    for (int j = i * (frm.Width + 2); j < (i + 1) * (frm.Width + 2); j++)
                    {
                        verIndex2[index] = j;
                        index++;
                    }
                }
                else
                {
                    for (int j = (i + 1) * (frm.Width + 2) - 1; j >= i * (frm.Width + 2); j--)
                    {
                        verIndex2[index] = j;
                        index++;
                    }
                }
            }


            // Columns start right after the rows, at index frameVertex.Length, and alternate
            // direction in the same way.
            for (int i = 0, index = frameVertex.Length; i < frm.Width + 2; i++)
            {
                if (i % 2 == 0)
                {
                    for (int j = 0; j < frm.Height + 2; j++)
                    {
                        verIndex2[index] = j * (frm.Width + 2) + i;
                        index++;
                    }
                }
                else
                {
                    for (int j = frm.Height + 1; j >= 0; j--)
                    {
                        verIndex2[index] = j * (frm.Width + 2) + i;
                        index++;
                    }
                }
            }
        }

        // Set buffer
        private void setBufData()
        {
            // when called from backgound thread, we should wait
            if (this.output.InvokeRequired)
            {
                if (this.setBufDelegate == null)
                {
                    this.setBufDelegate = new SetBufDelegate(this.setBufData);
                }

                this.output.Invoke(this.setBufDelegate);

                return;
            }

            this.disposeBuffers();

            // Pool.Default resources are released in device_DeviceLost, so this must run again
            // after every reset before drawing.
            this.vertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionColored), frameVertex.Length, device, 0,
                                  CustomVertex.PositionColored.Format, Pool.Default);
            vertexBuffer.SetData(frameVertex, 0, LockFlags.None);

            // Set vertex indices
            this.idx_buf = new IndexBuffer(typeof(int), verIndex.GetLength(0), this.device, Usage.WriteOnly, Pool.Default);
            this.idx_buf.SetData(verIndex, 0, LockFlags.None);

            // Set grid index
            this.idx_buf2 = new IndexBuffer(typeof(int), verIndex2.GetLength(0), this.device, Usage.WriteOnly, Pool.Default);
            this.idx_buf2.SetData(verIndex2, 0, LockFlags.None);

            // then draw stream
            this.device.SetStreamSource(0, vertexBuffer, 0);
        }

        // Set camera location and angle
        private void setUpCamera()
        {
            // closest and farthest camera distance based on plane size
            boundingRadius = Math.Min(height_3D, width_3D) / 2f;
            // 카메라에서 그림까지의 거리를 맞춰줌.
            eyePosition = Math.Max(height_3D, width_3D) * 1.5f;
            // Vector3.Empty marks a camera that has not been placed yet; only then are the start
            // position and the zoom-1 distance fixed, so later buffer rebuilds keep the user's
            // view.
            if (cam_coord_3D.Equals(Vector3.Empty))
            {
                cam_coord_3D = new Vector3(-0.7f * Math.Min(height_3D, width_3D),
                                            height_3D * 0.3f,
                                            -width_3D * 0.7f);
                initialCamDistance = Vector3.Subtract(cam_coord_3D, lookatPoint).Length();
            }

            // camera range parameters
            nearEyeRange = Math.Min(stepY, stepX);
            farEyeRange = eyePosition * 2;

            // Viewing transform matrix
            this.setZoomCoef(this.DrawPrefs.ZoomCoef);

            this.device.SetTransform(TransformType.Projection, Matrix.PerspectiveFovLH(eyeRange, (float)output.Width / (float)output.Height, nearEyeRange, farEyeRange));
            this.device.Transform.View = Matrix.LookAtLH(cam_coord_3D, this.getPointToLookAt(), vecXface);
        }

        #endregion

        #region drawing handlers

        // 기본적으로 화면에 보여지는 것은 Frame을 기반으로 만들어낸다.
        protected override void drawFrame(Frame frm)
        {
            if (this.DrawPrefs.UseBlur)
            {
                // The blur target is reused between frames and recreated only when the frame size
                // changes.
                if (this.blurredFrame == null
                    || this.blurredFrame.Height != frm.Height
                    || this.blurredFrame.Width != frm.Width)
                {
                    this.blurredFrame = new Frame(frm.Height, frm.Width);
                }

                gausBlur.ubGaussSmoothing8u(frm, this.blurredFrame, this.DrawPrefs.BlurCoefficient);

                frm = this.blurredFrame;
            }

            // build vertex buffer
            // 프레임만큼 버텍스버퍼를 만들어 내고, 이를 기준으로 그림을 그린다.
            if (this.frameVertex == null)
                fillVertexBuffer(frm);

            // build buffer
            if (this.vertexBuffer == null || this.vertexBuffer.Disposed)
            {
                this.setBufData();
                this.setUpCamera();
            }

            drawOnDevice(frm);
        }

        // 이때, 그림요소(device)들에 넣어줌
        private void drawOnDevice(Frame frm)
        {
            // 비동기적으로 수행..
            // 화면에 출력시 출력하는 스레드가 어떤 스레드인지 어떤 컨트롤인지를 따지고 드는 출력방식 (= 차일드 컨트롤일 수 있다.)
            // 만약 멀티 컨트롤이면, 컨트롤이 달라서 동기화가 제대로 이루어지지 않음, 데이터 레이스 (또는 데드락이 생길 수 있다)
            // 따라서 이를 방지하기 위한 방식.
            // 스레드 수준에서 처리함.
            // 비동기적으로 수행하지 않으면 데이터 레이스 발생
            if (this.output.InvokeRequired)
            {
                if (this.drawOnDeviceDelegate == null)
                {
                    this.drawOnDeviceDelegate = new DrawOnDeviceDelegate(this.drawOnDevice);
                }

                // Waits for the previous asynchronous draw to finish before queuing another, so at
                // most one draw is pending on the UI thread.
                if (asyncResult != null)
                {
                    output.EndInvoke(asyncResult);
                }

                asyncResult = this.output.BeginInvoke(this.drawOnDeviceDelegate, new object[] { frm });

                return;
            }

            // Locks parentControl and then output, the same order that device_DeviceResizing uses
            // for output, so the device is not drawn while it is being resized.
            lock (parentControl)
            {
                if (!lost)
                {
                    lock (this.output)
                    {

                        // device
                        // build buffer
                        if (this.vertexBuffer == null || this.vertexBuffer.Disposed)
                        {
                            this.setBufData();
                            this.setUpCamera();
                        }

                        device.Clear(ClearFlags.ZBuffer | ClearFlags.Target, Color.CornflowerBlue, 1.0f, 0);

                        // color vertices
                        // Vertex buffer의 org는 격자점
                        CustomVertex.PositionColored[] lockedVertex = (CustomVertex.PositionColored[])this.vertexBuffer.Lock(0, 0);

                        // By default, frame will be sent to device from top to bottom (or left to right)
                        if (this.DrawPrefs.Flip)
                        {
                            // frame에서의 height/width은 각 센서에 해당하는 격자화한 위치를 찍은 것이다.
                            // 또는 interpolation이 적용된 음영 값을 표시한 것임
                            for (int i = 0, index = 0; i < frm.Height + 2; i++)
                            {
                                for (int j = 0; j < frm.Width + 2; j++)
                                {
                                    // 격자점의 크기, 높이를 지정함.
                                    // 음영은 Palette에서 가져옴.

                                    if (i > 0 && i <= frm.Height && j > 0 && j <= frm.Width)
                                    {
                                        // color vertex
                                        int depth = (int)frm.getData(i - 1, frm.Width - j);
                                        lockedVertex[index].Color = this.DrawPrefs.Palette.getArgbColor(depth);

                                        // height of the vertex
                                        lockedVertex[index].Z = -Math.Max(frm.getData(i - 1, frm.Width - j), 0) * (float)this.DrawPrefs.ScaleFactor;
                                    }
                                    else
                                    {
                                        // Set to some default value for border / Color must be set for grid drawing
                                        lockedVertex[index].Color = Color.White.ToArgb();
                                    }

                                    index++;
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0, index = 0; i < frm.Height + 2; i++)
                            {
                                for (int j = 0; j < frm.Width + 2; j++)
                                {
                                    if (i > 0 && i <= frm.Height && j > 0 && j <= frm.Width)
                                    {
                                        // color vertex
                                        int depth = (int)frm.getData(i - 1, j - 1);
                                        lockedVertex[index].Color = this.DrawPrefs.Palette.getArgbColor(depth);

                                        // height of the vertex
                                        lockedVertex[index].Z = -Math.Max(frm.getData(i - 1, j - 1), 0) * (float)this.DrawPrefs.ScaleFactor;
                                    }
                                    else
                                    {
                                        // Set to some default value for border / Color must be set for grid drawing
                                        lockedVertex[index].Color = Color.White.ToArgb();
                                    }

                                    index++;
                                }
                            }
                        }

                        vertexBuffer.Unlock();

                        // Actual drawing
                        // Color vertices according to current frame data

                        device.BeginScene();

                        // In D3DFVF_TRIANGLESTRIP style,
                        // v[0], v[1], v[2], v[3], v[4], v[5] ..
                        // will be rendered as an triangle stream as
                        // [0,1,2], [1,2,3], [2,3,4] ...
                        device.Indices = idx_buf;
                        // The strip length is the index count minus 2, because a strip of n
                        // indices draws n - 2 triangles.
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleStrip,
                            0,
                            0,
                            frameVertex.GetLength(0),
                            0,
                            (frm.Height + 1) * (frm.Width + 2) * 2 - 2);

                        #region draw grid

                        if (this.DrawPrefs.DrawGrid)
                        {
                            // Color vertices with default value
                            lockedVertex = (CustomVertex.PositionColored[])this.vertexBuffer.Lock(0, 0);

                            for (int i = 0, index = 0; i < frm.Height + 2; i++)
                            {
                                for (int j = 0; j < frm.Width + 2; j++)
                                {
                                    lockedVertex[index].Color = Color.Gray.ToArgb();

                                    index++;
                                }
                            }

                            vertexBuffer.Unlock();

                            device.Indices = idx_buf2;
                            device.DrawIndexedPrimitives(PrimitiveType.LineStrip,
                                0,
                                0,
                                frameVertex.GetLength(0),
                                0,
                                lockedVertex.Length * 2 - 1);
                        }

                        #endregion

                        device.EndScene();

                        // try to display result, catch error if lost device is lost
                        try
                        {
                            device.Present();
                        }
                        catch (DeviceLostException)
                        {
                            // If Present reports a lost device, a reset is tried at once; if that
                            // also fails, the device is marked lost and later draws retry the
                            // reset.
                            try
                            {
                                device.Reset(this.ppData);
                            }
                            catch (DeviceLostException)
                            {
                                lost = true;
                            }
                        }
                    }
                }
                else
                {
                    try
                    {
                        // While the device is lost, each draw request only tries to reset it; the
                        // frame is drawn again from device_DeviceReset.
                        if (this.device != null && !this.device.Disposed)
                            device.Reset(this.ppData);
                    }
                    catch (DeviceLostException)
                    {
                        // just ignore; still lost
                    }
                }
            }
        }

        #endregion

        #region zoom and rotation functions

        public double zoomOutOneUnit()
        {
            this.setZoomCoef(this.DrawPrefs.ZoomCoef - this.DrawPrefs.ZoomMinUnit);

            return this.DrawPrefs.ZoomCoef;
        }

        public double zoomInOneUnit()
        {
            this.setZoomCoef(this.DrawPrefs.ZoomCoef + this.DrawPrefs.ZoomMinUnit);

            return this.DrawPrefs.ZoomCoef;
        }


        public double zoomByValue(double pct)
        {
            this.setZoomCoef(pct);

            return this.DrawPrefs.ZoomCoef;
        }

        private double setZoomCoef(double zoomCoef)
        {
            // maintain current direction
            Vector3 currentDir = Vector3.Subtract(cam_coord_3D, lookatPoint);
            // Zoom 1 puts the camera at initialCamDistance and zoom 0 puts it at eyePosition.
            // Distance falls linearly as zoom rises. For example, with eyePosition 300 and initial
            // distance 100, zoom 1.5 gives 300 - 1.5*200 = 0, which is then clamped up to
            // boundingRadius.
            float tempMag = eyePosition - (float)zoomCoef * (eyePosition - initialCamDistance);
            if (tempMag < boundingRadius)
            {
                // The coefficient is recomputed so the stored zoom value matches the clamped
                // distance.
                zoomCoef = (eyePosition - boundingRadius) / (eyePosition - initialCamDistance);
                tempMag = boundingRadius;
            }

            if (tempMag > eyePosition)
            {
                zoomCoef = 0;
                tempMag = eyePosition;
            }

            currentDir.Multiply(tempMag / currentDir.Length());
            currentDir.Add(lookatPoint);

            cam_coord_3D = currentDir;

            device.Transform.View = Matrix.LookAtLH(cam_coord_3D, getPointToLookAt(), vecXface);
            this.DrawPrefs.ZoomCoef = zoomCoef;

            this.redraw();

            return this.DrawPrefs.ZoomCoef;
        }

        // camera rotate to X,Y axis
        private void rotateCameraXY(int degree)
        {
            // rotation matrix
            double angle = degree / 180.0 * Math.PI;
            // The names are swapped (cos holds sin and sin holds cos), so this matrix rotates by
            // 90 degrees minus the angle rather than by the angle. Callers rely on the resulting
            // direction.
            float cosAngle = (float)Math.Sin(angle);
            float sinAngle = (float)Math.Cos(angle);

            // subtract view vector by lookatPoint vector
            Vector3 tempVec = new Vector3(cam_coord_3D.X, cam_coord_3D.Y, 0);
            // Only X and Y change; Z is copied back unchanged, so this rotation is about the Z
            // axis through the look-at point.
            tempVec.Subtract(lookatPoint);

            // gets cam_coord_3D to the lookatPoint
            cam_coord_3D.X = tempVec.X * sinAngle - tempVec.Y * cosAngle + lookatPoint.X;
            cam_coord_3D.Y = tempVec.X * cosAngle + tempVec.Y * sinAngle + lookatPoint.Y;

            device.Transform.View = Matrix.LookAtLH(cam_coord_3D, getPointToLookAt(), vecXface);
        }

        // camera rotate to Z axis
        private void rotateCameraZ(int degree)
        {
            // rotation matrix
            double angle = degree / 180.0 * Math.PI;

            float lenVecToCam = Vector3.Length((Vector3.Subtract(cam_coord_3D, lookatPoint)));
            // The distance in the XY plane is taken from |cam - lookat| and cam.Z, which is only
            // correct while lookatPoint.Z is 0.
            float SquareRoot = (float)Math.Sqrt(lenVecToCam * lenVecToCam - cam_coord_3D.Z * cam_coord_3D.Z);

            cam_coord_3D.Z = cam_coord_3D.Z * (float)Math.Cos(angle) + SquareRoot * (float)Math.Sin(angle);
            // The camera is kept on the Z <= 0 side, so the surface is never seen from below.
            if (cam_coord_3D.Z > 0)
            {
                cam_coord_3D.Z = 0;
            }

            Vector3 tempVec = Vector3.Subtract(cam_coord_3D, lookatPoint);
            // After moving Z, the vector is rescaled so the camera keeps its distance to the
            // look-at point.
            tempVec.Scale(lenVecToCam / tempVec.Length());

            // gets cam_coord_3D to the lookatPoint
            cam_coord_3D = Vector3.Add(lookatPoint, tempVec);
            device.Transform.View = Matrix.LookAtLH(cam_coord_3D, getPointToLookAt(), vecXface);
        }

        /* actually it does not make a double. It get as input, int */
        public double rotateCWOneUnit()
        {
            // gaussRadius, set to 10 in the constructor, is used here as the degrees for one
            // rotation step.
            this.rotateCameraXY(this.gaussRadius);
            this.DrawPrefs.RotateDegree += this.gaussRadius;

            this.redraw();

            return this.DrawPrefs.RotateDegree;
        }

        public double rotateCCWOneUnit()
        {
            this.rotateCameraXY(-this.gaussRadius);
            this.DrawPrefs.RotateDegree -= this.gaussRadius;

            this.redraw();

            return this.DrawPrefs.RotateDegree;
        }

        public double rotateByValue(int angleDegree)
        {
            this.rotateCameraXY(angleDegree);

            return 0;
        }

        public void flipVertical()
        {
            // A vertical flip is a 180 degree turn combined with the horizontal mirror.
            this.rotateByValue(180);

            this.DrawPrefs.Flip = !this.DrawPrefs.Flip;

            this.redraw();
        }

        public void flipHorizontal()
        {
            this.DrawPrefs.Flip = !this.DrawPrefs.Flip;

            this.redraw();
        }

        #endregion

        #region Setters

        public double setAspectX(double aspectX)
        {
            this.DrawPrefs.AspectX = aspectX;

            if (this.currentFrame != null)
            {
                // A new aspect changes vertex positions, so the vertices, device buffers and
                // camera are all rebuilt; the camera keeps its position because cam_coord_3D is
                // already set.
                this.fillVertexBuffer(this.currentFrame);
                this.setBufData();
                this.setUpCamera();

                this.redraw();
            }

            return this.DrawPrefs.AspectX;
        }

        public double setAspectY(double aspectY)
        {
            this.DrawPrefs.AspectY = aspectY;

            if (this.currentFrame != null)
            {
                this.fillVertexBuffer(this.currentFrame);
                this.setBufData();
                this.setUpCamera();

                this.redraw();
            }

            return this.DrawPrefs.AspectY;
        }

        #endregion

        Vector3 getPointToLookAt()
        {
            // camera coordinate with identical z-coordinate to lookatPoint
            Vector3 tempPoint = new Vector3(cam_coord_3D.X, cam_coord_3D.Y, 0);
            tempPoint.Subtract(lookatPoint);

            // ratio of the length projected onto the plane to the distance of the camera
            float ratioOfEyeRange = tempPoint.Length() / (Vector3.Subtract(lookatPoint, cam_coord_3D)).Length();

            tempPoint = Vector3.Add(lookatPoint, Vector3.Multiply(Vector3.Normalize(tempPoint),
                                    Math.Max(height_3D, width_3D) / 4 * ratioOfEyeRange));

            return tempPoint;
        }

        public void fitToScreen()
        {

        }

        public override void Dispose()
        {
            if (this.disposeDelegate == null)
            {
                this.disposeDelegate = new DisposeDelegate(this.Dispose);
            }

            if (output.InvokeRequired)
            {
                output.Invoke(this.disposeDelegate);
                return;
            }

            base.Dispose();

            if (this.vertexBuffer != null)
            {
                this.vertexBuffer.Dispose();
                // The index buffers are assumed to exist whenever the vertex buffer does, because
                // setBufData creates all three together.
                this.idx_buf.Dispose();
                this.idx_buf2.Dispose();
            }

            this.device.Dispose();
        }

        private delegate void DrawOnDeviceDelegate(Frame frm);
        private delegate void DisposeDelegate();
        private delegate void InitDelegate();
        private delegate void DeviceResizingDelegate(object sender, System.ComponentModel.CancelEventArgs e);
        private delegate void SetBufDelegate();
    }


    [Serializable]
    public class DrawPreferences3D : DrawPreferences2D
    {
        private double verticalDegree;
        protected double scaleFactor;

        public DrawPreferences3D() : base()
        {
            this.reset();
        }

        [System.ComponentModel.Browsable(false)]
        public double VerticalDegree
        {
            get
            {
                return this.verticalDegree;
            }
            set
            {
                if (value <= 180 && value >= -180)
                    this.verticalDegree = value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public int RotateDegree
        {
            get
            {
                return this.rotateDegree;
            }
            set
            {
                // The remainder keeps the sign of the value, so the result lies in -359..359.
                this.rotateDegree = value % 360;
            }
        }

        [System.ComponentModel.DisplayName("Data scale factor")]
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Scales the height of data peaks")]
        public double ScaleFactor
        {
            get
            {
                return this.scaleFactor;
            }
            set
            {
                this.scaleFactor = value;
            }
        }

        public override void reset()
        {
            base.reset();

            this.VerticalDegree = 45;
            this.ZoomCoef = 1;
            this.BlurCoefficient = 0.5;
            this.DrawGrid = true;
            ScaleFactor = 0.01;
            RotateDegree = 270;
            // Flip defaults to true, so frames are mirrored left to right unless the user changes
            // it.
            Flip = true;
        }
    }
}
