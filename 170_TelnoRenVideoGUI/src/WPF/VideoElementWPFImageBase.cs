using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using TelnoRen.Services.Logging;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.GUI.WPF
{
	/// <summary>
	/// WPF Image that shows video frames. Subclasses keep the latest frame under LockObj, set
	/// NewFrame, and build and fill their image source in RecreateBitmapSource and
	/// SourceInvalidate; InvalidateVideo runs both once per new frame, either when the subclass
	/// calls it or, with RenderOnCompositionTargetRendering, on every WPF render pass.
	/// </summary>
	public abstract class VideoElementWPFImageBase : Image, IVideoElementWPF
	{
		private bool _renderOnCompositionTargetRendering;
		private bool _flip;
		private bool _mirror;
		private double _imageRotationAngle;
		private double _imageWidth;
		private double _imageHeight;

		protected VideoElementWPFImageBase()
		{
			Stretch = Stretch.Fill;
			RenderTransformOrigin = new Point(0.5, 0.5);
			SourceImageTransforms = ImageProcessingTransforms.Default;
		}

		#region Properties

		/// <summary>
		/// Guards the frame, the buffers and the flags below between the thread that delivers
		/// frames and the UI thread.
		/// </summary>
		protected object LockObj { get; } = new object();

		protected bool IsDisposed { get; set; }

		/// <summary>
		/// Set when the frame size or format changed, so RecreateBitmapSource builds a new source.
		/// </summary>
		protected bool RecreateBuffer { get; set; } = true;

		/// <summary>
		/// Set for each received frame and cleared once InvalidateVideo has shown it.
		/// </summary>
		protected bool NewFrame { get; set; }

		/// <summary>
		/// Whether the received frame must be converted into InternalPixelFormat before display.
		/// </summary>
		protected bool DoConvert { get; set; }

		protected InteropBitmap BitmapSource { get; set; }

		public VideoPixelFormat InternalPixelFormat { get; protected set; }

		public uint PixelWidth { get; protected set; }

		public uint PixelHeight { get; protected set; }

		/// <summary>
		/// Display width after the frame's aspect-ratio correction; the element's desired width.
		/// </summary>
		public double ImageWidth
		{
			get { return _imageWidth; }
			protected set
			{
				_imageWidth = value;
				InvalidateMeasureOnUiThread();
			}
		}

		/// <summary>
		/// Display height after the frame's aspect-ratio correction; the element's desired height.
		/// </summary>
		public double ImageHeight
		{
			get { return _imageHeight; }
			protected set
			{
				_imageHeight = value;
				InvalidateMeasureOnUiThread();
			}
		}

		System.Windows.Controls.Image IVideoElementWPF.Image
		{
			get { return this; }
		}

		/// <summary>
		/// Rotation of the shown image in degrees, about its centre.
		/// </summary>
		public double ImageRotationAngle
		{
			get { return _imageRotationAngle; }
			set
			{
				_imageRotationAngle = value;
				UpdateImageTransforms();
			}
		}

		/// <summary>
		/// Shows the image upside down.
		/// </summary>
		public bool Flip
		{
			get { return _flip; }
			set
			{
				_flip = value;
				UpdateImageTransforms();
			}
		}

		/// <summary>
		/// Shows the image left-right mirrored.
		/// </summary>
		public bool Mirror
		{
			get { return _mirror; }
			set
			{
				_mirror = value;
				UpdateImageTransforms();
			}
		}

		public ImageProcessingTransforms SourceImageTransforms { get; set; }

		/// <summary>
		/// When true, InvalidateVideo runs on every WPF render pass (CompositionTarget.Rendering)
		/// instead of being called per frame.
		/// </summary>
		public bool RenderOnCompositionTargetRendering
		{
			get { return _renderOnCompositionTargetRendering; }
			set
			{
				if (value == _renderOnCompositionTargetRendering)
					return;
				_renderOnCompositionTargetRendering = value;
				if (value)
					CompositionTarget.Rendering += CompositionTargetRendering;
				else
					CompositionTarget.Rendering -= CompositionTargetRendering;
			}
		}

		#endregion

		#region Methods

		public abstract void Dispose();

		public virtual void ClearFrame()
		{
		}

		protected abstract void RecreateBitmapSource();

		protected abstract void SourceInvalidate();

		/// <summary>
		/// Shows the pending frame, at most once per received frame; nothing happens after
		/// disposal. A failed copy is logged and the frame dropped.
		/// </summary>
		protected void InvalidateVideo()
		{
			lock (LockObj)
			{
				if (!NewFrame || IsDisposed)
					return;

				try
				{
					if (RecreateBuffer)
						RecreateBitmapSource();
					SourceInvalidate();
				}
				catch (Exception ex)
				{
					Log.Video.Error("VideoElementWPFImageBase.InvalidateVideo: error copying video frame. " + ex);
				}
				NewFrame = false;
			}
		}

		/// <summary>
		/// Applies Mirror, Flip and ImageRotationAngle as the element's render transform, on the UI
		/// thread.
		/// </summary>
		protected void UpdateImageTransforms()
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action(UpdateImageTransforms));
				return;
			}

			var transforms = new TransformGroup();
			transforms.Children.Add(new ScaleTransform(Mirror ? -1 : 1, Flip ? -1 : 1));
			transforms.Children.Add(new RotateTransform(ImageRotationAngle));
			RenderTransform = transforms;
		}

		/// <summary>
		/// Asks for the display size (ImageWidth x ImageHeight), scaled down uniformly to fit.
		/// </summary>
		protected override Size MeasureOverride(Size constraint)
		{
			if (ImageWidth <= 0 || ImageHeight <= 0)
				return base.MeasureOverride(constraint);

			var scale = Math.Min(
				double.IsInfinity(constraint.Width) ? 1 : constraint.Width / ImageWidth,
				double.IsInfinity(constraint.Height) ? 1 : constraint.Height / ImageHeight);
			scale = Math.Min(scale, 1);
			return new Size(ImageWidth * scale, ImageHeight * scale);
		}

		private void InvalidateMeasureOnUiThread()
		{
			if (Dispatcher.CheckAccess())
				InvalidateMeasure();
			else
				Dispatcher.BeginInvoke(new Action(InvalidateMeasure));
		}

		private void CompositionTargetRendering(object sender, EventArgs e)
		{
			InvalidateVideo();
		}

		#endregion
	}
}
