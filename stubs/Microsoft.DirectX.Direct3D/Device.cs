// Stand-in for Managed DirectX 1.1 (Microsoft.DirectX.Direct3D.dll): a rendering device bound to a
// window. It keeps the states and transforms it is given and draws nothing; the device is never
// lost, so DeviceLost/DeviceReset are raised only by Reset.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public class Device : IDisposable
    {
        private readonly Control renderWindow;
        private PresentParameters[] presentationParameters;

        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
        {
            this.renderWindow = renderWindow;
            this.presentationParameters = presentationParameters;
            RenderState = new RenderStates();
            Transform = new Transforms();
        }

        public event EventHandler DeviceLost;
        public event EventHandler DeviceReset;
        /// <summary>
        /// This stub never raises DeviceResizing because it does not watch the window. Managed
        /// DirectX raises it when the window is resized and then resets the device unless a handler
        /// sets Cancel.
        /// </summary>
        public event CancelEventHandler DeviceResizing;
        public event EventHandler Disposing;

        public bool Disposed { get; private set; }

        public RenderStates RenderState { get; private set; }

        public Transforms Transform { get; private set; }

        public VertexFormats VertexFormat { get; set; }

        public IndexBuffer Indices { get; set; }

        public PresentParameters PresentationParameters
        {
            get { return presentationParameters != null && presentationParameters.Length > 0 ? presentationParameters[0] : null; }
        }

        /// <summary>A back buffer the size of the window's client area.</summary>
        public Surface GetBackBuffer(int swapChain, int backBuffer, BackBufferType backBufferType)
        {
            // Each call makes a new, zero-filled surface, so pixels written through one are not
            // seen by Present or by a later call. In Direct3D this returns the device's own back
            // buffer.
            Size size = renderWindow != null ? renderWindow.ClientSize : Size.Empty;
            return new Surface(size.Width, size.Height);
        }

        public void SetTransform(TransformType state, Matrix matrix)
        {
            switch (state)
            {
                case TransformType.View:
                    Transform.View = matrix;
                    break;
                case TransformType.Projection:
                    Transform.Projection = matrix;
                    break;
                case TransformType.World:
                    Transform.World = matrix;
                    break;
            }
        }

        public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes)
        {
        }

        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
        {
        }

        public void BeginScene()
        {
        }

        public void EndScene()
        {
        }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primCount)
        {
        }

        public void Present()
        {
        }

        /// <summary>Takes the new parameters; raises DeviceLost then DeviceReset as a reset does.</summary>
        public void Reset(params PresentParameters[] presentationParameters)
        {
            this.presentationParameters = presentationParameters;
            if (DeviceLost != null)
                DeviceLost(this, EventArgs.Empty);
            if (DeviceReset != null)
                DeviceReset(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (Disposed)
                return;
            if (Disposing != null)
                Disposing(this, EventArgs.Empty);
            Disposed = true;
        }
    }

    public class RenderStates
    {
        public bool Lighting { get; set; }
        public FillMode FillMode { get; set; }
        public ShadeMode ShadeMode { get; set; }
        public Cull CullMode { get; set; }
        public bool ZBufferEnable { get; set; }
    }

    public class Transforms
    {
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Matrix World { get; set; }
    }
}
