/*
 * Shows the template part PART_Content through a translate transform followed by a scale
 * transform, so the content can be zoomed and panned, and acts as the IScrollInfo for a hosting
 * ScrollViewer. ContentScale and ContentOffsetX/Y are the core state: their change callbacks
 * update the transforms, raise change events and invalidate the scroll owner, and their coerce
 * callbacks clamp the scale and limit the offsets. Zoom and VideoZoomMode sit on top of them: Zoom
 * multiplies a base scale chosen by the mode, and a mode change either runs a fill or fit routine
 * or starts a per-frame subject-focus chase on CompositionTarget.Rendering. Measure and arrange
 * record the content's natural size and the viewport size, then reapply the current mode on every
 * arrange pass. Mouse, wheel and touch handlers switch to ZoomFree and set the scale and offsets
 * directly.
 */
#region

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils;
using MelraLin.WpfFramework.Helpers;
#endregion

namespace MelraLin.WpfFramework.Controls.ZoomAndPan
{
    public sealed class ZoomAndPanControl : ContentControl, IScrollInfo
    {
        /// <summary>
        /// Template part named PART_Content. It stays null until OnApplyTemplate finds it, and the
        /// methods that depend on it either return early or throw while it is null.
        /// </summary>
        FrameworkElement content;
        /// <summary>
        /// Scale half of the content's RenderTransform. ContentScale_PropertyChanged copies
        /// ContentScale into both of its axes.
        /// </summary>
        ScaleTransform contentScaleTransform;
        /// <summary>
        /// Translate half of the RenderTransform, holding the negated content offsets in unscaled
        /// content units. It is applied before the scale.
        /// </summary>
        TranslateTransform contentOffsetTransform;

        /// <summary>
        /// Size of the control itself in device-independent pixels, taken from the latest measure
        /// or arrange. ViewportWidth and ViewportHeight read it.
        /// </summary>
        Size viewport = new Size(0, 0);
        /// <summary>
        /// Content's desired size when measured with infinite space, which is its size at scale 1.
        /// The extent, the fill and fit base scales and the pan limits are all derived from it.
        /// </summary>
        Size unScaledExtent = new Size(0, 0);

        /// <summary>
        /// Set by the two animated-zoom methods until the ContentScale animation completes. While
        /// it is set, Zoom and mode changes are ignored, offset coercion skips the bounds
        /// constraint, and every scale change recomputes the offsets from the zoom-focus
        /// properties.
        /// </summary>
        bool isAnimatingZoom = false;
		/// <summary>
		/// Mode requested before the template supplied content. OnApplyTemplate replays it once and
		/// then clears it.
		/// </summary>
		private VideoZoomModeEnum? pendingZoomMode;
		/// <summary>
		/// True while SubjectFocusFollowTick is attached to CompositionTarget.Rendering. It stops
		/// the handler from being attached twice.
		/// </summary>
		private bool subjectFocusFollowing;
		/// <summary>
		/// Scale the subject-focus chase moves toward, already clamped to
		/// MinContentScale..MaxContentScale.
		/// </summary>
		private double subjectFocusTargetScale;
		/// <summary>
		/// Content-space point the chase moves to the viewport centre: the midpoint of the latest
		/// focus rectangle.
		/// </summary>
		private Point subjectFocusTargetContentFocus;
		/// <summary>
		/// True only while ArrangeOverride re-applies the current mode. It makes
		/// ApplySubjectFocusZoom jump to the target instead of gliding.
		/// </summary>
		private bool reframingForLayout;
		/// <summary>
		/// Rendering time of the previous chase tick. TimeSpan.MinValue means no tick has run since
		/// the chase started.
		/// </summary>
		private TimeSpan subjectFocusLastRenderTime;

		/// <summary>
		/// Time constant of the exponential smoothing used while re-zooming on the subject
		/// focus rectangle. The remaining distance to the target shrinks by a factor of
		/// e for each this many seconds, so the camera decelerates smoothly as it arrives
		/// instead of jumping frame to frame.
		/// </summary>
		private const double SubjectFocusSmoothingSeconds = 0.18;

        /// <summary>
        /// Set while ContentScale_PropertyChanged writes offsets during an animated zoom. It stops
        /// the offset callbacks from rewriting ContentZoomFocusX/Y, so every animation frame pins
        /// the same content point.
        /// </summary>
        bool disableContentFocusSync;
        /// <summary>
        /// ContentViewportWidth/Height capped at the content's unscaled size. When zoomed out, this
        /// keeps the derived zoom focus inside the content.
        /// </summary>
        double constrainedContentViewportWidth;
        double constrainedContentViewportHeight;

		/// <summary>
		/// Changing ZoomingEnabled mirrors its value into IsManipulationEnabled, so touch
		/// manipulation events arrive only while zooming is enabled.
		/// </summary>
		public static readonly DependencyProperty ZoomingEnabledProperty = For<ZoomAndPanControl>.Register(o => o.ZoomingEnabled, false, SetManipulationEnabled);

		static void SetManipulationEnabled(ZoomAndPanControl arg1, DependencyPropertyChangedEventArgs<bool> arg2)
		{
			arg1.IsManipulationEnabled = arg1.ZoomingEnabled;
		}

		/// <summary>
		/// Zoom is a multiplier on the current mode's base scale and is coerced to 0.5..10. For
		/// example, a fit base of 0.45 with Zoom 2 gives ContentScale 0.9.
		/// </summary>
		public static readonly DependencyProperty ZoomProperty = For<ZoomAndPanControl>.Register
					(
						v => v.Zoom,
						1,
						ZoomPropertyChanged,
						Zoom_Coerce
					);



		/// <summary>
		/// XOffset and YOffset pass through coercion unchanged and copy each new value into
		/// ContentOffsetX/Y, where the real limits apply.
		/// </summary>
		public static readonly DependencyProperty XOffsetProperty = For<ZoomAndPanControl>.Register
															(
																v => v.XOffset,
																0.0,
																XOffsetPropertyChanged,
																XOffset_Coerce
															);



		public static readonly DependencyProperty YOffsetProperty = For<ZoomAndPanControl>.Register
															(
																v => v.YOffset,
																0.0,
																YOffsetPropertyChanged,
																YOffset_Coerce
															);


		/// <summary>
		/// Pixels per content unit. At 2, one content unit covers two viewport pixels.
		/// </summary>
		public static readonly DependencyProperty ContentScaleProperty = For<ZoomAndPanControl>.Register
															(
																v => v.ContentScale,
																1.0,
																ContentScale_PropertyChanged,
																ContentScale_Coerce
															);

		/// <summary>
		/// The default of 1 only holds until ArrangeOverride replaces it with a value computed from
		/// the viewport and content sizes.
		/// </summary>
		public static readonly DependencyProperty MinContentScaleProperty = For<ZoomAndPanControl>.Register
															(
																v => v.MinContentScale,
																1.0,
																MinOrMaxContentScale_PropertyChanged
															);

		/// <summary>
		/// Upper bound for every scale the control sets. The chase, the zoom methods and
		/// ContentScale coercion all clamp to it.
		/// </summary>
		public static readonly DependencyProperty MaxContentScaleProperty = For<ZoomAndPanControl>.Register
															(
																v => v.MaxContentScale,
																10.0,
																MinOrMaxContentScale_PropertyChanged
															);

		/// <summary>
		/// Content-space coordinate of the viewport's top-left corner. The translate transform
		/// holds its negation.
		/// </summary>
		public static readonly DependencyProperty ContentOffsetXProperty = For<ZoomAndPanControl>.Register
															(
																v => v.ContentOffsetX,
																0.0,
																ContentOffsetX_PropertyChanged,
																ContentOffsetX_Coerce
															);

		public static readonly DependencyProperty ContentOffsetYProperty = For<ZoomAndPanControl>.Register
															(
																v => v.ContentOffsetY,
																0.0,
																ContentOffsetY_PropertyChanged,
																ContentOffsetY_Coerce
															);

		/// <summary>
		/// Length in seconds passed to AnimationHelper for each animated zoom or snap.
		/// </summary>
		public static readonly DependencyProperty AnimationDurationProperty = For<ZoomAndPanControl>.Register
															(
																v => v.AnimationDuration,
																0.4
															);

		/// <summary>
		/// Content point kept on screen during an animated zoom. At other times the offset
		/// callbacks keep it at the centre of the visible content.
		/// </summary>
		public static readonly DependencyProperty ContentZoomFocusXProperty = For<ZoomAndPanControl>.Register
															(
																v => v.ContentZoomFocusX,
																0.0
															);

		public static readonly DependencyProperty ContentZoomFocusYProperty = For<ZoomAndPanControl>.Register
															(
																v => v.ContentZoomFocusY,
																0.0
															);

		/// <summary>
		/// Viewport pixel where ContentZoomFocusX/Y is held during an animated zoom.
		/// </summary>
		public static readonly DependencyProperty ViewportZoomFocusXProperty = For<ZoomAndPanControl>.Register
															(
																v => v.ViewportZoomFocusX,
																0.0
															);

		public static readonly DependencyProperty ViewportZoomFocusYProperty = For<ZoomAndPanControl>.Register
															(
																v => v.ViewportZoomFocusY,
																0.0
															);

		/// <summary>
		/// Viewport size divided by ContentScale, which is the number of content units visible on
		/// each axis.
		/// </summary>
		public static readonly DependencyProperty ContentViewportWidthProperty = For<ZoomAndPanControl>.Register
															(
																v => v.ContentViewportWidth,
																0.0,
																ContentViewportWidth_PropertyChanged
															);

		public static readonly DependencyProperty ContentViewportHeightProperty = For<ZoomAndPanControl>.Register
															(
																v => v.ContentViewportHeight,
																0.0,
																ContentViewportHeight_PropertyChanged
															);

		public static readonly DependencyProperty VideoZoomModeProperty = For<ZoomAndPanControl>.Register
															(
																v => v.VideoZoomMode,
																VideoZoomModeEnum.ZoomFill,
																ZoomModePropertyChanged
															);

		/// <summary>
		/// Only the IScrollInfo MouseWheelUp/Down/Left/Right members read this flag.
		/// </summary>
		public static readonly DependencyProperty IsMouseWheelScrollingEnabledProperty = For<ZoomAndPanControl>.Register
																(
																	v => v.IsMouseWheelScrollingEnabled,
																	false
																);

		/// <summary>
		/// Read by the offset coerce callbacks to choose between strict bounds and looser limits.
		/// </summary>
		public static readonly DependencyProperty ConstrainPanToBoundsProperty = For<ZoomAndPanControl>.Register
																(
																	v => v.ConstrainPanToBounds,
																	false
																);
		/// <summary>
		/// Chooses the point that UpdateContentScaleFromZoom zooms about: the visible centre when
		/// true, the content's centre when false.
		/// </summary>
		public static readonly DependencyProperty ZoomAboutViewportCenterProperty = For<ZoomAndPanControl>.Register
																(
																	v => v.ZoomAboutViewportCenter,
																	false
																);

		/// <summary>
		/// The rectangle (in source-image coordinates) that should be kept in frame while the
		/// control is in <see cref="VideoZoomModeEnum.SubjectFocus"/> mode. Setting this property
		/// while in that mode re-zooms (eased over time) so the rectangle occupies as much of the
		/// viewport as possible; changes that arrive while a re-zoom is in progress are absorbed
		/// into the same glide rather than restarting it, so tracking stays smooth.
		/// </summary>
		public static readonly DependencyProperty SubjectFocusRectProperty = For<ZoomAndPanControl>.Register
																(
																	v => v.SubjectFocusRect,
																	(Rect?) null,
																	SubjectFocusRectPropertyChanged
																);

        public double Zoom
        {
            get { return (double) (GetValue(ZoomProperty) ?? 0); }
            set { SetValue(ZoomProperty, value); }
        }

        public double XOffset
        {
            get { return (double) (GetValue(XOffsetProperty) ?? 0d); }
            set { SetValue(XOffsetProperty, value); }
        }

        public double YOffset
        {
            get { return (double) (GetValue(YOffsetProperty) ?? 0d); }
            set { SetValue(YOffsetProperty, value); }
        }

		public VideoZoomModeEnum VideoZoomMode
		{
			get { return (VideoZoomModeEnum) (GetValue(VideoZoomModeProperty) ?? VideoZoomModeEnum.ZoomFill); }
			set { SetValue(VideoZoomModeProperty, value); }
		}

        public double ContentOffsetX
        {
            get { return (double)(GetValue(ContentOffsetXProperty) ?? 0d); }
            set { SetValue(ContentOffsetXProperty, value); }
        }

        public event EventHandler ContentOffsetXChanged;

        public double ContentOffsetY
        {
            get { return (double)(GetValue(ContentOffsetYProperty) ?? 0d); }
            set { SetValue(ContentOffsetYProperty, value); }
        }

        public event EventHandler ContentOffsetYChanged;

        public double ContentScale
        {
            get { return (double)(GetValue(ContentScaleProperty) ?? 0d); }
            set { SetValue(ContentScaleProperty, value); }
        }

        public event EventHandler ContentScaleChanged;

        /// <summary>
        /// Raised only when ContentViewportWidth or ContentViewportHeight moves by at least 0.01
        /// content units.
        /// </summary>
        public event EventHandler ContentViewportSizeChanged;

        /// <summary>
        /// Raised from the content's SizeChanged handler, after the visible content size has been
        /// recomputed.
        /// </summary>
        public event EventHandler ContentSizeChanged;

        public double MinContentScale
        {
            get { return (double)(GetValue(MinContentScaleProperty) ?? 0d); }
            set { SetValue(MinContentScaleProperty, value); }
        }

        public double MaxContentScale
        {
            get { return (double)(GetValue(MaxContentScaleProperty) ?? 0d); }
            set { SetValue(MaxContentScaleProperty, value); }
        }

        public double ContentZoomFocusX
        {
            get { return (double)(GetValue(ContentZoomFocusXProperty) ?? 0d); }
            set { SetValue(ContentZoomFocusXProperty, value); }
        }

        public double ContentZoomFocusY
        {
            get { return (double)(GetValue(ContentZoomFocusYProperty) ?? 0d); }
            set { SetValue(ContentZoomFocusYProperty, value); }
        }

        public double ViewportZoomFocusX
        {
            get { return (double)(GetValue(ViewportZoomFocusXProperty) ?? 0d); }
            set { SetValue(ViewportZoomFocusXProperty, value); }
        }

        public double ViewportZoomFocusY
        {
            get { return (double)(GetValue(ViewportZoomFocusYProperty) ?? 0d); }
            set { SetValue(ViewportZoomFocusYProperty, value); }
        }

        public double AnimationDuration
        {
            get { return (double)(GetValue(AnimationDurationProperty) ?? 0d); }
            set { SetValue(AnimationDurationProperty, value); }
        }

        public double ContentViewportWidth
        {
            get { return (double)(GetValue(ContentViewportWidthProperty) ?? 0d); }
            set { SetValue(ContentViewportWidthProperty, value); }
        }

        public static void ZoomPropertyChanged(ZoomAndPanControl control, DependencyPropertyChangedEventArgs<double> zoom)
        {
            control.UpdateContentScaleFromZoom(zoom.NewValue, control.VideoZoomMode);
        }

        /// <summary>
        /// Converts Zoom into a ContentScale for the given mode and applies it without animation
        /// through ZoomAboutPoint. ZoomFree returns at once, because the input handlers set the
        /// scale themselves. An animated zoom also returns, since ZoomAboutPoint would cancel the
        /// running scale animation.
        /// </summary>
        void UpdateContentScaleFromZoom(double zoomNewValue, VideoZoomModeEnum zoomMode)
        {
            if (zoomMode == VideoZoomModeEnum.ZoomFree)
                return;
            if (isAnimatingZoom)
                return;

            var newContentScale = CalculateContentScaleFromZoom(zoomNewValue, zoomMode);
            Point zoomFocus;
            // The visible centre in content units keeps the current view centred. The other branch
            // uses the centre of the content's unscaled size.
            if (ZoomAboutViewportCenter)
                zoomFocus = new Point(ContentOffsetX + ContentViewportWidth / 2, ContentOffsetY + ContentViewportHeight / 2);
            else
                zoomFocus = new Point(unScaledExtent.Width / 2, unScaledExtent.Height / 2);
            ZoomAboutPoint(newContentScale, zoomFocus);
        }

        public static void XOffsetPropertyChanged(ZoomAndPanControl control, DependencyPropertyChangedEventArgs<double> zoom)
        {
            control.ContentOffsetX = zoom.NewValue;
        }

        public static void YOffsetPropertyChanged(ZoomAndPanControl control, DependencyPropertyChangedEventArgs<double> zoom)
        {
            control.ContentOffsetY = zoom.NewValue;
        }

        static void ContentViewportWidth_PropertyChanged(ZoomAndPanControl control, DependencyPropertyChangedEventArgs<double> d)
	    {
            var sender = control;

            // The difference is measured in content units. It filters out the small floating-point
            // changes that come from dividing the viewport by the scale.
            if (Math.Abs(d.NewValue - d.OldValue) < 0.01) return; // avoid unnecessary updates 
            if (sender.ContentViewportSizeChanged != null)
                sender.ContentViewportSizeChanged(sender, EventArgs.Empty);
	    }

        static void ContentViewportHeight_PropertyChanged(ZoomAndPanControl control, DependencyPropertyChangedEventArgs<double> d)
        {
            var sender = control;

            if (Math.Abs(d.NewValue - d.OldValue) < 0.01) return; // avoid unnecessary updates 
            if (sender.ContentViewportSizeChanged != null)
                sender.ContentViewportSizeChanged(sender, EventArgs.Empty);
        }

        public double ContentViewportHeight
        {
            get { return (double)(GetValue(ContentViewportHeightProperty) ?? 0d); }
            set { SetValue(ContentViewportHeightProperty, value); }
        }

        public static void ZoomModePropertyChanged(ZoomAndPanControl control, DependencyPropertyChangedEventArgs<VideoZoomModeEnum> zoomMode)
        {
            control.HandleZoomModeChanged(zoomMode.NewValue, zoomMode.OldValue);
        }

        public bool IsMouseWheelScrollingEnabled
        {
            get { return (bool)(GetValue(IsMouseWheelScrollingEnabledProperty) ?? false); }
            set { SetValue(IsMouseWheelScrollingEnabledProperty, value); }
        }

        public bool ConstrainPanToBounds
        {
            get { return (bool)(GetValue(ConstrainPanToBoundsProperty) ?? false); }
            set { SetValue(ConstrainPanToBoundsProperty, value); }
        }

        public bool ZoomAboutViewportCenter
        {
            get { return (bool)(GetValue(ZoomAboutViewportCenterProperty) ?? false); }
			set { SetValue(ZoomAboutViewportCenterProperty, value); }
		}

		/// <summary>
		/// The subject-focus rectangle in source-image coordinates. Only meaningful while the
		/// control is in <see cref="VideoZoomModeEnum.SubjectFocus"/> mode; assigning it while
		/// that mode is active eases the zoom so the rectangle fills as much of the viewport as
		/// possible.
		/// </summary>
		public Rect? SubjectFocusRect
		{
			get { return (Rect?) GetValue(SubjectFocusRectProperty); }
			set { SetValue(SubjectFocusRectProperty, value); }
		}

		static void SubjectFocusRectPropertyChanged(ZoomAndPanControl control, DependencyPropertyChangedEventArgs<Rect?> args)
		{
			control.HandleSubjectFocusRectChanged(args.NewValue);
		}

		/// <summary>
		/// Outside SubjectFocus mode the new rectangle is only stored. ApplyZoomMode reads
		/// SubjectFocusRect again when that mode is entered.
		/// </summary>
		private void HandleSubjectFocusRectChanged(Rect? newRect)
		{
			if (VideoZoomMode != VideoZoomModeEnum.SubjectFocus)
			{
				return;
			}
			ApplySubjectFocusZoom(newRect);
		}

		/// <summary>
		/// Retargets the subject-focus camera: the zoom scale that makes the tracked rectangle
		/// fill as much of the viewport as possible, centred on the rectangle. The camera then
		/// chases that target on a per-frame exponential curve (see
		/// <see cref="SubjectFocusFollowTick"/>) rather than animating to it, so every refresh
		/// re-aims the chase while the glide stays continuous.
		/// </summary>
		private void ApplySubjectFocusZoom(Rect? targetRect)
		{
			// Without content there is nothing to frame. Layout re-applies the mode after the
			// template arrives.
			if (content == null)
			{
				return;
			}

			// A missing rectangle falls back to fill framing and stops any running chase.
			if (targetRect == null)
			{
				StopSubjectFocusFollow();
				ScaleToFill();
				return;
			}

			var rect = targetRect.Value;
			if (rect.Width <= 0 || rect.Height <= 0)
			{
				StopSubjectFocusFollow();
				ScaleToFill();
				return;
			}

			// The target needs a real viewport. Every arrange pass re-applies the mode, so the
			// framing is computed once a size exists.
			if (ViewportWidth <= 0 || ViewportHeight <= 0)
			{
				return;
			}

			// Largest scale at which the whole rectangle still fits. For example, a viewport of
			// 800x450 and a rectangle of 200x200 give min(4, 2.25) = 2.25, so the rectangle fills
			// the height.
			double targetScale = Math.Min(ViewportWidth / rect.Width, ViewportHeight / rect.Height);
			subjectFocusTargetScale = Math.Min(Math.Max(targetScale, MinContentScale), MaxContentScale);
			subjectFocusTargetContentFocus = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);

			if (reframingForLayout)
			{
				// The control just changed size (for example when a panel opens or closes), so
				// the camera should reframe immediately rather than glide to the new framing.
				StopSubjectFocusFollow();
				SettleOnSubjectFocusTarget();
				return;
			}

			StartSubjectFocusFollow();
		}

		/// <summary>
		/// Jumps straight to the target. ContentScale is set first so the offsets are coerced
		/// against the new visible size. The offset is the target centre minus half the visible
		/// width at the target scale: centre 500, viewport 800 and scale 2 give 500 - 200 = 300.
		/// </summary>
		private void SettleOnSubjectFocusTarget()
		{
			ContentScale = subjectFocusTargetScale;
			ContentOffsetX = subjectFocusTargetContentFocus.X - ViewportWidth / subjectFocusTargetScale / 2;
			ContentOffsetY = subjectFocusTargetContentFocus.Y - ViewportHeight / subjectFocusTargetScale / 2;
		}

		/// <summary>
		/// If a chase is already running, only the target fields have changed and the next tick
		/// reads them, so a stream of rectangles retargets one continuous glide.
		/// </summary>
		private void StartSubjectFocusFollow()
		{
			if (subjectFocusFollowing)
			{
				return;
			}
			// Hands the ContentScale and offset bindings over to manual tweening.
			AnimationHelper.CancelAnimation(this, ContentScaleProperty);
			AnimationHelper.CancelAnimation(this, ContentOffsetXProperty);
			AnimationHelper.CancelAnimation(this, ContentOffsetYProperty);
			subjectFocusFollowing = true;
			// Sentinel, so the first step of the chase assumes a single refresh interval
			// rather than everything since the camera last ran.
			subjectFocusLastRenderTime = TimeSpan.MinValue;
			// Rendering fires once per frame on the UI thread. The handler is removed on arrival,
			// when leaving the mode, on relayout and on Unloaded.
			CompositionTarget.Rendering += SubjectFocusFollowTick;
		}

		/// <summary>
		/// Does nothing when no chase is running, so callers can call it without checking first.
		/// </summary>
		private void StopSubjectFocusFollow()
		{
			if (!subjectFocusFollowing)
			{
				return;
			}
			subjectFocusFollowing = false;
			CompositionTarget.Rendering -= SubjectFocusFollowTick;
		}

		/// <summary>
		/// CompositionTarget.Rendering handler driving the continuous subject-focus chase. Each
		/// frame the camera closes a fraction of the remaining gap (time constant
		/// <see cref="SubjectFocusSmoothingSeconds"/>), so the zoom decelerates smoothly as it
		/// arrives, and re-aims at the latest rectangle so tracking never stops gliding.
		/// </summary>
		private void SubjectFocusFollowTick(object sender, EventArgs e)
		{
			// Ends the chase if the mode has changed since it started, or if content is missing.
			if (VideoZoomMode != VideoZoomModeEnum.SubjectFocus || content == null)
			{
				StopSubjectFocusFollow();
				return;
			}

			// Skips the frame without stopping the chase. A zero scale would divide by zero in the
			// centre calculations below.
			if (ViewportWidth <= 0 || ViewportHeight <= 0 || ContentScale <= 0)
			{
				return;
			}

			// Any argument that is not RenderingEventArgs is treated as time zero.
			TimeSpan now = (e as RenderingEventArgs)?.RenderingTime ?? TimeSpan.Zero;
			double deltaSeconds = subjectFocusLastRenderTime == TimeSpan.MinValue
				? 1.0 / 60
				: (now - subjectFocusLastRenderTime).TotalSeconds;
			subjectFocusLastRenderTime = now;

			// Clamped so a spike of dropped frames cannot produce an oversized catch-up step
			// that reads as a jump.
			deltaSeconds = Math.Min(Math.Max(deltaSeconds, 0), 0.1);

			// Fraction of the remaining gap closed this frame. At 1/60 s this is 1 - e^(-0.0926),
			// about 0.088. At the 0.1 s cap it is about 0.43. Because the curve is exponential,
			// two frames of length dt close the same gap as one frame of 2dt.
			double followRatio = 1 - Math.Exp(-deltaSeconds / SubjectFocusSmoothingSeconds);

			// The chase moves the visible centre rather than the offset. Moving the offset while
			// the scale changes would shift the centre away from the target.
			double currentCenterX = ContentOffsetX + ViewportWidth / ContentScale / 2;
			double currentCenterY = ContentOffsetY + ViewportHeight / ContentScale / 2;

			double nextScale = ContentScale + (subjectFocusTargetScale - ContentScale) * followRatio;
			double nextCenterX = currentCenterX + (subjectFocusTargetContentFocus.X - currentCenterX) * followRatio;
			double nextCenterY = currentCenterY + (subjectFocusTargetContentFocus.Y - currentCenterY) * followRatio;

			// Arrival means the scale is within 0.05% of the target (0.001 at scale 2) and the
			// centre is within half a content unit on both axes. The values then snap to the exact
			// target and the handler is removed.
			bool arrived =
				Math.Abs(subjectFocusTargetScale - nextScale) <= subjectFocusTargetScale * 0.0005 &&
				Math.Abs(subjectFocusTargetContentFocus.X - nextCenterX) <= 0.5 &&
				Math.Abs(subjectFocusTargetContentFocus.Y - nextCenterY) <= 0.5;

			if (arrived)
			{
				nextScale = subjectFocusTargetScale;
				nextCenterX = subjectFocusTargetContentFocus.X;
				nextCenterY = subjectFocusTargetContentFocus.Y;
			}

			// Clamped again because ArrangeOverride can change MinContentScale between ticks.
			nextScale = Math.Min(Math.Max(nextScale, MinContentScale), MaxContentScale);
			ContentScale = nextScale;
			ContentOffsetX = nextCenterX - ViewportWidth / nextScale / 2;
			ContentOffsetY = nextCenterY - ViewportHeight / nextScale / 2;

			if (arrived)
			{
				StopSubjectFocusFollow();
			}
		}

        /// <summary>
        /// Applies a new scale in this order: the transform, ContentScaleChanged, then the visible
        /// content size, which also refreshes the translation. During an animated zoom it then
        /// moves the offsets so the content focus stays under the viewport focus, and finally tells
        /// the scroll owner that the extent has changed.
        /// </summary>
        static void ContentScale_PropertyChanged(ZoomAndPanControl control, DependencyPropertyChangedEventArgs<double> d)
        {
            var c = control;
            if (c.contentScaleTransform != null)
            {
                c.contentScaleTransform.ScaleX = c.ContentScale;
                c.contentScaleTransform.ScaleY = c.ContentScale;
            }
            if (c.ContentScaleChanged != null)
                c.ContentScaleChanged(c, EventArgs.Empty);
            c.UpdateContentViewportSize();
            if (c.isAnimatingZoom)
            {
                try
                {
                    c.disableContentFocusSync = true;
                    // Distance of the viewport focus from the viewport centre, converted to
                    // content units below. For example, viewport 800, focus pixel 600, scale 2 and
                    // content focus 300 give (600 - 400) / 2 = 100 and a visible width of 400. The
                    // offset is 300 - 200 - 100 = 0, and (300 - 0) * 2 = 600, so the point stays
                    // on pixel 600.
                    double halfViewWidth = c.ViewportZoomFocusX - c.ViewportWidth / 2;
                    double halfViewHeight = c.ViewportZoomFocusY - c.ViewportHeight / 2;
                    double adjustXBy = halfViewWidth / c.ContentScale;
                    double adjustYBy = halfViewHeight / c.ContentScale;
                    c.ContentOffsetX = c.ContentZoomFocusX - c.ContentViewportWidth / 2 - adjustXBy;
                    c.ContentOffsetY = c.ContentZoomFocusY - c.ContentViewportHeight / 2 - adjustYBy;
                }
                finally
                {
                    c.disableContentFocusSync = false;
                }
            }
            if (c.scrollOwner != null)
                c.scrollOwner.InvalidateScrollInfo();
        }

		static double Zoom_Coerce(ZoomAndPanControl d, double baseValue)
        {
            // This fixed range is separate from MinContentScale and MaxContentScale, which clamp
            // the resulting ContentScale.
            return MathHelper.Clamp(baseValue, 0.5, 10);
        }

        static double XOffset_Coerce(ZoomAndPanControl d, double baseValue)
        {
            return baseValue;
        }

        static double YOffset_Coerce(ZoomAndPanControl d, double baseValue)
        {
            return baseValue;
        }



		static double ContentScale_Coerce(ZoomAndPanControl d, double baseValue)
        {
            var c = d;
            var value = baseValue;
            // need noise guard in case silverlight sends garbage messages
            value = double.IsNaN(value) ? 1.0 : value;
            // constrain
            value = Math.Min(Math.Max(value, c.MinContentScale), c.MaxContentScale);
            return value;
        }

        static void MinOrMaxContentScale_PropertyChanged(ZoomAndPanControl control, DependencyPropertyChangedEventArgs<double> d)
        {
            var c = control;
            // make sure the content scale is between new bounds 
            c.ContentScale = Math.Min(Math.Max(c.ContentScale, c.MinContentScale), c.MaxContentScale);
        }

        /// <summary>
        /// Pushes the new offset into the translation and, unless an animated zoom is driving the
        /// offsets, moves the content zoom focus to the new visible centre. It then raises
        /// ContentOffsetXChanged and refreshes the scroll owner.
        /// </summary>
        static void ContentOffsetX_PropertyChanged(ZoomAndPanControl control, DependencyPropertyChangedEventArgs<double> d)
        {
            var c = control;
            c.UpdateTranslationX();
            if (!c.disableContentFocusSync)
            {
                c.UpdateContentZoomFocusX();
            }
            if (c.ContentOffsetXChanged != null)
            {
                c.ContentOffsetXChanged(c, EventArgs.Empty);
            }

            // When the change came from SetHorizontalOffset or SetVerticalOffset, the scroll owner
            // started it, so it is not invalidated again.
            if (!c.disableScrollOffsetSync)
            {
                if (c.scrollOwner != null)
                {
                    c.scrollOwner.InvalidateScrollInfo();
                }
            }
        }

        /// <summary>
        /// Works on the negated offset, which is the translation. With ConstrainPanToBounds and no
        /// animated zoom, content wider than the visible width allows offsets 0..width - visible:
        /// width 1000 and visible 400 allow 0..600. Narrower content stays inside the viewport.
        /// Otherwise, the first range keeps the viewport centre over the content and the second
        /// keeps the content centre inside the viewport.
        /// </summary>
        static double ContentOffsetX_Coerce(ZoomAndPanControl c, double value)
        {
            value *= -1;
            double width = c.unScaledExtent.Width;
            double coercedValue;

            if (c.ConstrainPanToBounds && !c.isAnimatingZoom)
            {
                    if (width > c.ContentViewportWidth)
                    {
                        var maxVisibleWidth = width - c.ContentViewportWidth;
                        coercedValue = MathHelper.Clamp(value, -maxVisibleWidth, 0);
                }
                else
                {
                    var maxNotVisibleWidth = c.ContentViewportWidth - width;
                    coercedValue = MathHelper.Clamp(value, 0, maxNotVisibleWidth);
                }
                    }
                    else
                    {
                if (width * c.ContentScale > c.ContentViewportWidth)
                {
                    coercedValue = MathHelper.Clamp(value, -width + c.ContentViewportWidth / 2, c.ContentViewportWidth / 2);
                }
                        else
                        {
                            coercedValue = MathHelper.Clamp(value, -width / 2, c.ContentViewportWidth - width / 2);
                        }
                    }
            return -coercedValue;
        }

        static void ContentOffsetY_PropertyChanged(ZoomAndPanControl control, DependencyPropertyChangedEventArgs<double> d)
        {
            var c = control;
            c.UpdateTranslationY();
            if (!c.disableContentFocusSync)
            {
                c.UpdateContentZoomFocusY();
            }
            if (c.ContentOffsetYChanged != null)
            {
                c.ContentOffsetYChanged(c, EventArgs.Empty);
            }

            if (!c.disableScrollOffsetSync)
            {
                if (c.scrollOwner != null)
                {
                    c.scrollOwner.InvalidateScrollInfo();
                }
            }
        }

        /// <summary>
        /// Same rules as ContentOffsetX_Coerce, applied to heights.
        /// </summary>
        static double ContentOffsetY_Coerce(ZoomAndPanControl c, double value)
        {
            value *= -1;
            double height = c.unScaledExtent.Height;
            double coercedValue;

            if (c.ConstrainPanToBounds && !c.isAnimatingZoom)
            {
                if (height > c.ContentViewportHeight)
                {
                    var maxVisibleHeight = height - c.ContentViewportHeight;
                    coercedValue = MathHelper.Clamp(value, -maxVisibleHeight, 0);
                }
                else
                {
                    var maxNotVisibleHeight = c.ContentViewportHeight - height;
                    coercedValue = MathHelper.Clamp(value, 0, maxNotVisibleHeight);
                }
            }
            else
            {
                if (height * c.ContentScale > c.ContentViewportHeight)
                {
                    coercedValue = MathHelper.Clamp(value, -height + c.ContentViewportHeight / 2, c.ContentViewportHeight / 2);
                }
                else
                {
                    coercedValue = MathHelper.Clamp(value, -height / 2, c.ContentViewportHeight - height / 2);
                }
            }
            return -coercedValue;
        }

        /// <summary>
        /// Puts the viewport focus back at the viewport centre, so later animated zooms and layout
        /// changes start from the centre.
        /// </summary>
        void ResetViewportZoomFocus()
        {
            ViewportZoomFocusX = ViewportWidth/2;
            ViewportZoomFocusY = ViewportHeight/2;
        }

        /// <summary>
        /// use this API when there is a need to animate to a new zoom
        /// examples are user mouse scrolling and scale to fit button
        /// this API should only be called from main thread
        /// </summary>
        /// <param name="newScale">
        /// the new content scale</param>
        /// <param name="contentRect">
        /// the content rect to move to the center of viewport
        /// </param>
        public void AnimatedZoomTo(double newScale, Rect contentRect)
        {
            // The scale animates toward newScale. When that animation finishes, the offsets are
            // set to the rectangle's top-left corner.
            AnimatedZoomPointToViewportCenter(newScale, new Point(contentRect.X + contentRect.Width/2, contentRect.Y + contentRect.Height/2), (s, a) =>
                                                                                                               {
                                                                                                                   ContentOffsetX = contentRect.X;
                                                                                                                   ContentOffsetY = contentRect.Y;
                                                                                                               });
        }

        /// <summary>
        /// zooms while preserving or reasonably close to preserving the actual aspect ratio
        /// </summary>
        /// <param name="contentRect"></param>
        public void AnimatedZoomTo(Rect contentRect)
        {
            // For example, at scale 2 with 400x300 content units visible and a 100x100 rectangle,
            // w = 4 and h = 3, so the new scale is 2 * 3 = 6 and the rectangle fills the height.
            var w = ContentViewportWidth / contentRect.Width;
            var h = ContentViewportHeight / contentRect.Height;
            var v = ContentScale * Math.Min(w, h);

            AnimatedZoomPointToViewportCenter(v, new Point(contentRect.X + contentRect.Width / 2, contentRect.Y + contentRect.Height / 2));
        }

        /// <summary>
        /// zooms while preserving or reasonably close to preserving the actual aspect ratio
        /// </summary>
        /// <param name="contentRect"></param>
        public void AnimatedZoomToMax(Rect contentRect)
        {
            var w = ContentViewportWidth / contentRect.Width;
            var h = ContentViewportHeight / contentRect.Height;
            // With the same numbers as AnimatedZoomTo(Rect), Math.Max gives 2 * 4 = 8, so the
            // rectangle fills the width and its overflow on the other axis is cropped.
            var v = ContentScale * Math.Max(w, h);

            AnimatedZoomPointToViewportCenter(v, new Point(contentRect.X + contentRect.Width / 2, contentRect.Y + contentRect.Height / 2));
        }

        /// <summary>
        /// zooms while preserving or reasonably close to preserving the actual aspect ratio
        /// This method doesn't animate over time. Use <see cref="AnimatedZoomTo(Rect)"/> to animate.
        /// </summary>
        /// <param name="contentRect"></param>
        public void ZoomTo(Rect contentRect)
        {
            // The scale is always the fit base scale at Zoom 1. contentRect only supplies the
            // point that is centred.
            var v = CalculateContentScaleFromZoom(1, VideoZoomModeEnum.ZoomFit);
            var zoomPoint = new Point(contentRect.X + contentRect.Width / 2, contentRect.Y + contentRect.Height / 2);
            ZoomPointToViewportCenter(v, zoomPoint);
        }


        public void ZoomToMax(Rect contentRect)
        {
            // Uses the fill base scale at Zoom 1. As in ZoomTo, the rectangle only supplies the
            // centre.
            var v = CalculateContentScaleFromZoom(1, VideoZoomModeEnum.ZoomFill);
            ZoomPointToViewportCenter(v, new Point(contentRect.X + contentRect.Width / 2, contentRect.Y + contentRect.Height / 2));
        }

        /// <summary>
        /// Base scale times zoom. For content 1000x1000 in an 800x450 viewport, the ratios are 0.8
        /// and 0.45: fill takes 0.8 and crops vertically, while fit takes 0.45. ZoomFree and
        /// SubjectFocus use the fit base. A zero extent gives an infinite scale, which the zoom
        /// methods reject with their IsFinite checks. Any other enum value throws.
        /// </summary>
        double CalculateContentScaleFromZoom(double zoom, VideoZoomModeEnum zoomMode)
        {
            double defaultScale;
            switch (zoomMode)
            {
                case VideoZoomModeEnum.ZoomFill:
                    defaultScale = Math.Max(ViewportWidth / unScaledExtent.Width, ViewportHeight / unScaledExtent.Height);
                    break;
                case VideoZoomModeEnum.ZoomFit:
				case VideoZoomModeEnum.ZoomFree:
				case VideoZoomModeEnum.SubjectFocus:
					defaultScale = Math.Min(ViewportWidth / unScaledExtent.Width, ViewportHeight / unScaledExtent.Height);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("zoomMode", zoomMode, null);
            }
            return zoom * defaultScale;
        }

        public void SnapTo(Point contentPoint)
        {
            // cancel running offset animations so the property sets take effect
            AnimationHelper.CancelAnimation(this, ContentOffsetXProperty);
            AnimationHelper.CancelAnimation(this, ContentOffsetYProperty);
            // The offsets still pass through coercion, so under ConstrainPanToBounds the point may
            // end up off centre.
            ContentOffsetX = contentPoint.X - ContentViewportWidth / 2;
            ContentOffsetY = contentPoint.Y - ContentViewportHeight / 2;
        }
        public void AnimatedSnapTo(Point contentPoint)
        {
            // The target offsets are computed from the visible size at the moment of the call, and
            // running offset animations are not cancelled before starting new ones.
            var x = contentPoint.X - ContentViewportWidth / 2;
            var y = contentPoint.Y - ContentViewportHeight / 2;
            AnimationHelper.StartAnimation(this, ContentOffsetXProperty, x, AnimationDuration);
            AnimationHelper.StartAnimation(this, ContentOffsetYProperty, y, AnimationDuration);
        }

        /// <summary>
        /// attempt to preserve the focus point 
        /// </summary>
        /// <param name="newContentScale"></param> 
        /// <param name="contentZoomFocus"></param>
        public void AnimatedZoomAboutPoint(double newContentScale, Point contentZoomFocus)
        {
            // NaN and infinite scales are ignored before any state changes.
            if (!double.IsFinite(newContentScale))
                return;
            newContentScale = Math.Min(Math.Max(newContentScale, MinContentScale), MaxContentScale);

            // Cancels any focus animation left over from AnimatedZoomPointToViewportCenter, so the
            // values set below stay fixed.
            AnimationHelper.CancelAnimation(this, ContentZoomFocusXProperty);
            AnimationHelper.CancelAnimation(this, ContentZoomFocusYProperty);
            AnimationHelper.CancelAnimation(this, ViewportZoomFocusXProperty);
            AnimationHelper.CancelAnimation(this, ViewportZoomFocusYProperty);
            ContentZoomFocusX = contentZoomFocus.X;
            ContentZoomFocusY = contentZoomFocus.Y;
            // Current screen pixel of the focus point. For example, focus 300, offset 100 and
            // scale 2 give pixel 400, and ContentScale_PropertyChanged keeps the point there on
            // every frame.
            ViewportZoomFocusX = (ContentZoomFocusX - ContentOffsetX) * ContentScale;
            ViewportZoomFocusY = (ContentZoomFocusY - ContentOffsetY) * ContentScale;

            // Must be set before the animation starts, because the first animated scale change
            // already depends on it.
            isAnimatingZoom = true;

            AnimationHelper.StartAnimation(this, ContentScaleProperty, newContentScale, AnimationDuration, (s, a) =>
            {
                isAnimatingZoom = false;
                // The viewport focus is not animated here, so the point holds still. Resetting it
                // afterwards returns the focus to the centre for later zooms.
                ResetViewportZoomFocus(); // reset to center for future changes
            });

        }

        /// <summary>
        /// move the content so that the point under the stationary viewport focus point stays fixed
        /// </summary>
        /// <param name="newContentScale"></param>
        public void ZoomAboutPoint(double newContentScale, Point contentZoomFocus)
        {
            if (!double.IsFinite(newContentScale))
                return;
            newContentScale = Math.Min(Math.Max(newContentScale, MinContentScale), MaxContentScale);

            // keep fixed point at same viewport point after zoom
            var viewFocusX = (contentZoomFocus.X - ContentOffsetX) * ContentScale;
            var viewFocusY = (contentZoomFocus.Y - ContentOffsetY) * ContentScale;
            Point viewFocus;

            // Despite its type, this holds content-unit distances from the left and top edges at
            // the new scale.
            viewFocus = new Point(viewFocusX / newContentScale, viewFocusY / newContentScale);

            // calculate screen point of zoom focus
            var screenPointX = contentZoomFocus.X - viewFocus.X;
            var screenPointY = contentZoomFocus.Y - viewFocus.Y;

            // As in SnapTo, running animations are cancelled so the values set below take effect.
            AnimationHelper.CancelAnimation(this, ContentScaleProperty);
            AnimationHelper.CancelAnimation(this, ContentOffsetXProperty);
            AnimationHelper.CancelAnimation(this, ContentOffsetYProperty);
            // The scale is set before the offsets so their coercion uses the new visible size.
            ContentScale = newContentScale;
            ContentOffsetX = screenPointX;
            ContentOffsetY = screenPointY;
        }

        public void AnimatedZoomTo(double contentScale)
        {
            // The visible centre in content units, so the view zooms in place.
            var point = new Point(ContentOffsetX + ContentViewportWidth / 2, ContentOffsetY + ContentViewportHeight / 2);
            AnimatedZoomAboutPoint(contentScale, point);
        }


        /// <summary>
        /// Compares the spare room on each axis in content units and passes ZoomTo a rectangle with
        /// zero size on the other axis. ZoomTo only uses the rectangle's centre, so the result is
        /// the fit scale centred on that midpoint.
        /// </summary>
        public void ZoomFill()
        {
            if (content == null)
                return;
            UpdateContentViewportSize();
            var v1 = ContentViewportHeight - content.ActualHeight;
            var v2 = ContentViewportWidth - content.ActualWidth;
            if (v1 > v2)
            {
                ZoomTo(new Rect(0, 0, 0, content.ActualHeight));
            }
            else
            {
                ZoomTo(new Rect(0, 0, content.ActualWidth, 0));
            }
        }

        public void ZoomTo(double contentScale)
        {
            // Instant counterpart of AnimatedZoomTo(double): it also keeps the visible centre
            // fixed.
            var point = new Point(ContentOffsetX + ContentViewportWidth / 2, ContentOffsetY + ContentViewportHeight / 2);
            ZoomAboutPoint(contentScale, point);
        }
        /// <summary>
        /// scale the content to fit the viewport
        /// </summary>
        public void AnimatedScaleToFit()
        {
            if (content == null)
                throw new InvalidOperationException("Cannot call AnimatedScaleToFit before the control template has been applied.");

            // Goes through AnimatedZoomTo(Rect), so the target is the current scale times the
            // smaller ratio of visible size to content size.
            AnimatedZoomTo(new Rect(0, 0, content.ActualWidth, content.ActualHeight));
        }

        public void ScaleToFit()
        {
            if (content == null)
                throw new InvalidOperationException("Cannot call ScaleToFit before the control template has been applied.");

            // Setting Zoom to 1 first runs ZoomPropertyChanged, which applies the mode's base
            // scale unless the mode is ZoomFree or a zoom animation is running. ZoomTo then
            // centres the content at the fit scale.
            Zoom = 1.0;
            ZoomTo(new Rect(0, 0, content.ActualWidth, content.ActualHeight));
        }

        public void AnimatedScaleToFill()
        {
            if (content == null)
                throw new InvalidOperationException("Cannot call AnimatedScaleToFill before the control template has been applied.");

            AnimatedZoomToMax(new Rect(0, 0, content.ActualWidth, content.ActualHeight));
        }

        public void ScaleToFill()
        {
            if (content == null)
                throw new InvalidOperationException("Cannot call ScaleToFill before the control template has been applied.");

            // Unlike ScaleToFit, this leaves Zoom unchanged.
            ZoomToMax(new Rect(0, 0, content.ActualWidth, content.ActualHeight));
        }

        public FrameworkElement GetContent()
        {
            return content;
        }

		static ZoomAndPanControl()
        {
            // Tells WPF to look up this type's theme style, which provides the template containing
            // PART_Content.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ZoomAndPanControl), new FrameworkPropertyMetadata(typeof(ZoomAndPanControl)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // A template without PART_Content leaves content null, and the transforms are never
            // created.
            content = Template.FindName("PART_Content", this) as FrameworkElement;

            if (content != null)
            {
                content.SizeChanged += content_SizeChanged;

                contentScaleTransform = new ScaleTransform(ContentScale, ContentScale);
                contentOffsetTransform = new TranslateTransform();
                UpdateTranslationX();
                UpdateTranslationY();
                var transformGroup = new TransformGroup();
                // Translate first and scale second, so a content point p appears at (p - offset) *
                // scale. The offset and focus formulas throughout the class depend on this order.
                transformGroup.Children.Add(contentOffsetTransform);
                transformGroup.Children.Add(contentScaleTransform);
                content.RenderTransform = transformGroup;

				if (pendingZoomMode.HasValue)
				{
					var mode = pendingZoomMode.Value;
					pendingZoomMode = null;
					// Replays the pending mode with ZoomFit as the old value.
					ApplyZoomMode(mode, VideoZoomModeEnum.ZoomFit);
				}
            }
        }

        void content_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A change in content size changes the limits used for the visible size and the
            // translation, so both are refreshed before listeners are told.
            UpdateContentViewportSize();
            if (ContentSizeChanged != null)
                ContentSizeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// use this API when there is a need to animate to a new zoom while moving the view to have a certain
        /// content point centered
        /// </summary>
        void AnimatedZoomPointToViewportCenter(double newContentScale, Point contentZoomFocus, EventHandler callback = null)
        {
            // NaN and infinite scales are ignored before any state changes.
            if (!double.IsFinite(newContentScale))
                return;
            newContentScale = Math.Min(Math.Max(newContentScale, MinContentScale), MaxContentScale);

            AnimationHelper.CancelAnimation(this, ContentZoomFocusXProperty);
            AnimationHelper.CancelAnimation(this, ContentZoomFocusYProperty);
            AnimationHelper.CancelAnimation(this, ViewportZoomFocusXProperty);
            AnimationHelper.CancelAnimation(this, ViewportZoomFocusYProperty);
            ContentZoomFocusX = contentZoomFocus.X;
            ContentZoomFocusY = contentZoomFocus.Y;
            // Starting screen pixel of the focus point. Animating this pixel to the viewport
            // centre, together with the scale, makes the point glide to the centre as the zoom
            // changes.
            ViewportZoomFocusX = (ContentZoomFocusX - ContentOffsetX) * ContentScale;
            ViewportZoomFocusY = (ContentZoomFocusY - ContentOffsetY) * ContentScale;

            isAnimatingZoom = true;

            AnimationHelper.StartAnimation( this, ContentScaleProperty, newContentScale, AnimationDuration, (s,a) =>
                { 
                    isAnimatingZoom = false;
                    if (callback != null)
                        callback(this, EventArgs.Empty);
                });
            // Both focus animations use the same duration as the scale animation, so the glide
            // ends together with the zoom. The callback runs only when the scale animation
            // completes.
            AnimationHelper.StartAnimation(this, ViewportZoomFocusXProperty, ViewportWidth / 2, AnimationDuration);
            AnimationHelper.StartAnimation(this, ViewportZoomFocusYProperty, ViewportHeight / 2, AnimationDuration);
        }

        /// <summary>
        /// use this API when there is a need to zoom to a new scale without animation
        /// while moving the view to have a certain content point centered
        /// </summary>
        /// <param name="newContentScale"></param>
        /// <param name="contentZoomFocus"></param>
        void ZoomPointToViewportCenter(double newContentScale, Point contentZoomFocus)
        {
            if (!double.IsFinite(newContentScale))
                return;
            newContentScale = Math.Min(Math.Max(newContentScale, MinContentScale), MaxContentScale);
            AnimationHelper.CancelAnimation(this, ContentScaleProperty);
            AnimationHelper.CancelAnimation(this, ContentOffsetXProperty);
            AnimationHelper.CancelAnimation(this, ContentOffsetYProperty);
            // The scale is set first so the two offsets are coerced against the new visible size.
            ContentScale = newContentScale;
            ContentOffsetX = contentZoomFocus.X - ContentViewportWidth / 2;
            ContentOffsetY = contentZoomFocus.Y - ContentViewportHeight / 2;
        }

        /// <summary>
        /// Both measure and arrange call this, and it returns when the size has not changed. On a
        /// real change it recomputes the visible size and the zoom focus, centres the viewport
        /// focus, then re-coerces the offsets against the new size.
        /// </summary>
        void UpdateViewportSize(Size newSize)
        {
            if (viewport == newSize)
                return;

            viewport = newSize;
            UpdateContentViewportSize();
            UpdateContentZoomFocusX();
            UpdateContentZoomFocusY();
            ResetViewportZoomFocus();

            ContentOffsetX = ContentOffsetX; // Revalidate constraints
            ContentOffsetY = ContentOffsetY; // Revalidate constraints

            if (scrollOwner != null)
                scrollOwner.InvalidateScrollInfo();
        }

        void UpdateContentViewportSize()
        {
            // For example, a viewport 800 wide at scale 2 shows 400 content units.
            ContentViewportWidth = ViewportWidth / ContentScale;
            ContentViewportHeight = ViewportHeight / ContentScale;
            // Caps the visible size at the content size, so the zoom focus computed from it lies
            // inside the content.
            constrainedContentViewportWidth = Math.Min(ContentViewportWidth, unScaledExtent.Width);
            constrainedContentViewportHeight = Math.Min(ContentViewportHeight, unScaledExtent.Height);
            UpdateTranslationX();
            UpdateTranslationY();
        }

        /// <summary>
        /// Ensure the Translation is always in agreement with ContentOffsetX
        /// This is made more difficult by the fact that the coercion of ContentOffsetX only happens on read.
        /// </summary>
        void UpdateTranslationX()
        {
            // the content offsets are inverted from the translations
            if (contentOffsetTransform != null)
                contentOffsetTransform.X = -ContentOffsetX;
        }

        void UpdateTranslationY()
        {
            // the content offsets are inverted from the translations
            if (contentOffsetTransform != null)
                contentOffsetTransform.Y = -ContentOffsetY;
        }

        void UpdateContentZoomFocusX()
        {
            // The focus is the centre of the visible region. When the content is narrower than the
            // view, it is the offset plus half the content width.
            ContentZoomFocusX = ContentOffsetX + constrainedContentViewportWidth / 2;
        }

        void UpdateContentZoomFocusY()
        {
            ContentZoomFocusY = ContentOffsetY + constrainedContentViewportHeight / 2;
        }

        /// <summary>
        /// Measures the content with unlimited space to get its natural size. The control then
        /// takes the whole constraint, using the content size only on axes where the constraint is
        /// unbounded.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            var availableSize = new Size(double.PositiveInfinity, double.PositiveInfinity);
            var size = base.MeasureOverride(availableSize);
            if (size != unScaledExtent)
            {
                unScaledExtent = size;
                if (scrollOwner != null)
                    scrollOwner.InvalidateScrollInfo();
            }
            // The constraint is recorded as the viewport here and again in ArrangeOverride.
            UpdateViewportSize(constraint);
            double width = constraint.Width, height = constraint.Height;
            if (double.IsInfinity(width))
                width = size.Width;
            if (double.IsInfinity(height))
                height = size.Height;
            return new Size(width, height);
        }

        /// <summary>
        /// Records the arranged content size and the viewport, recomputes the minimum scale,
        /// applies Zoom, and then re-applies the current mode. Because of this, fill, fit and
        /// subject-focus framing follow every resize.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            base.ArrangeOverride(arrangeBounds);
            if (content.DesiredSize != unScaledExtent)
            {
                unScaledExtent = content.DesiredSize;
                if (scrollOwner != null)
                    scrollOwner.InvalidateScrollInfo();
            }
            UpdateViewportSize(arrangeBounds);

            UpdateMinimumContentScale();

			UpdateContentScaleFromZoom(Zoom, VideoZoomMode);

			// Re-apply the mode with the camera settling immediately, since the framing now
			// has to be recomputed against the control's new size.
			reframingForLayout = true;
			// The try/finally clears reframingForLayout even if a mode routine throws, so later
			// subject-focus changes glide again.
			try
			{
				HandleZoomModeChanged(VideoZoomMode, VideoZoomMode);
			}
			finally
			{
				reframingForLayout = false;
			}

            return arrangeBounds;
        }

        /// <summary>
        /// Lets the content shrink to half the viewport on its more limited axis. For example, a
        /// viewport of 800x450 and content of 1000x1000 give min(0.4, 0.225) = 0.225. A zero extent
        /// produces an infinite value, which is not stored.
        /// </summary>
        void UpdateMinimumContentScale()
        {

            if (double.IsNaN(unScaledExtent.Width) || double.IsNaN(unScaledExtent.Height))
                return;
            
            var viewFocusVerticalScreenPoint = ViewportHeight / 2;

            var newMinContentScale =
                Math.Min(ViewportWidth / 2 / unScaledExtent.Width,
                    viewFocusVerticalScreenPoint / unScaledExtent.Height);

            if (!(double.IsNaN(newMinContentScale) || double.IsInfinity(newMinContentScale)))
                MinContentScale = newMinContentScale;
        }

        void ZoomAndPanControlMouseDown(object sender, MouseButtonEventArgs e)
        {
            // When zooming is enabled, mouse events promoted from a stylus are marked handled, so
            // touch input is handled only through the manipulation events.
            if (e.StylusDevice != null && ZoomingEnabled) // silverlight sometimes sends in a stylus device, which maps to left mouse
            {
                e.Handled = true;
                return;
            }
            var o = (ZoomAndPanControl)sender;
            o.GetContent().Focus();
            Keyboard.Focus(o.GetContent());

            this._mouseButtonDown = e.ChangedButton;
            // Press position in content coordinates. MouseMove measures drags against this point.
            this._origContentMouseDownPoint = e.GetPosition(o.GetContent());

            // Shift with the left or right button selects zooming. A plain left press selects
            // panning only when ZoomingEnabled is set.
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0 &&
                 (_mouseButtonDown == MouseButton.Left || _mouseButtonDown == MouseButton.Right))
            {
                this._mouseHandlingMode = MouseHandlingMode.Zooming;
            }
            else if (_mouseButtonDown == MouseButton.Left)
            {
                if (this.ZoomingEnabled)
                {
                    this._mouseHandlingMode = MouseHandlingMode.Panning;
                }
            }

            // The mouse is captured only when a handling mode was chosen, so moves and the release
            // reach this control even outside its bounds.
            if (this._mouseHandlingMode != MouseHandlingMode.None)
            {
                o.CaptureMouse();
                e.Handled = true;
            }
        }

        public bool ZoomingEnabled
        {
            get { return (bool)(GetValue(ZoomingEnabledProperty) ?? false); }
            set { SetValue(ZoomingEnabledProperty, value); }
        }

        private MouseButton _mouseButtonDown;
        private Point _origContentMouseDownPoint;
        private MouseHandlingMode _mouseHandlingMode;


        /// <summary>
        /// Resets the cursor override on every release, and ends the handling mode and mouse
        /// capture only if a mode was active.
        /// </summary>
        void ZoomAndPanControlMouseUp(object sender, MouseButtonEventArgs e)
        {
            Mouse.OverrideCursor = null;
            var o = (ZoomAndPanControl)sender;
            if (this._mouseHandlingMode != MouseHandlingMode.None)
            {
                o.ReleaseMouseCapture();
                this._mouseHandlingMode = MouseHandlingMode.None;
                e.Handled = true;
            }
        }

        void ZoomAndPanControlMouseMove(object sender, MouseEventArgs e)
        {
            var o = (ZoomAndPanControl)sender;
            // Ctrl with the left button pans even if no handling mode was set on press.
            var isDraggingMouse = (((Keyboard.Modifiers & ModifierKeys.Control)) != 0 && Mouse.LeftButton == MouseButtonState.Pressed);
            if ((this._mouseHandlingMode == MouseHandlingMode.Panning && this.ZoomingEnabled)
                || isDraggingMouse)
            {
                // Switching to ZoomFree first stops layout passes from re-framing the view while
                // the user drags.
                VideoZoomMode = VideoZoomModeEnum.ZoomFree;

                // Positions are read relative to the transformed content, so delta is already in
                // content units. Subtracting it returns the grabbed point to the cursor. For
                // example, a 100 px move at scale 2 gives delta 50.
                var delta = e.GetPosition(o.GetContent()) - _origContentMouseDownPoint;

                o.ContentOffsetX -= delta.X;
                o.ContentOffsetY -= delta.Y;
                e.Handled = true;

            }
        }

        void ZoomAndPanControlMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ZoomAndPanControl o = (ZoomAndPanControl)sender;

			// The wheel zooms only while Ctrl is held.
			if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
				return;

            var mousePosition = e.GetPosition(o.GetContent());

			// ZoomFree is set before Zoom changes, so ZoomPropertyChanged returns early instead of
			// overriding the scale set by ZoomAboutPoint.
			VideoZoomMode = VideoZoomModeEnum.ZoomFree;
            double zoom = CalculateContentScaleFromZoom(1, VideoZoomMode);

                // Each wheel event steps Zoom by 0.1 times the fit base scale, keeping the point
                // under the cursor fixed. For example, Zoom 1 with a base of 0.45 goes to 1.1 *
                // 0.45 = 0.495.
                if (e.Delta > 0)
                {
                    var newZoom = Zoom + 0.1;
                    var newContentScale = newZoom*zoom; 
                    o.ZoomAboutPoint(newContentScale, mousePosition);
				Zoom = newZoom;
                }
                else if (e.Delta < 0)
                {
                    var newZoom = Zoom - 0.1;
                    var newContentScale = newZoom*zoom; 
                    o.ZoomAboutPoint(newContentScale, mousePosition);
				Zoom = newZoom;
                }
            																									 
            e.Handled = true;
        }

        void ZoomAndPanManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Two or more contacts pinch-zoom about the first contact's position in content
            // coordinates, using the larger of the two scale factors for the step.
            if (e.Manipulators.ToList().Count > 1)
            {
				VideoZoomMode = VideoZoomModeEnum.ZoomFree;

                var zoom = CalculateContentScaleFromZoom(1, VideoZoomMode);
                var newZoom = Zoom * Math.Max(e.DeltaManipulation.Scale.X, e.DeltaManipulation.Scale.Y);
                var newContentScale = newZoom * zoom; 
                var iManipulator = e.Manipulators.FirstOrDefault();
                if (iManipulator != null)
                {
                    var contentPosition = iManipulator.GetPosition(content);
                    ZoomAboutPoint(newContentScale, contentPosition);
                    Zoom = newZoom;
                }
            }
            else if (e.Manipulators.ToList().Count == 1)
            {
                // A single contact pans. The translation is in pixels, so dividing it by the scale
                // gives content units: 100 px at scale 2 moves 50 units.
                var offsetToTranslate = e.DeltaManipulation.Translation;
                ContentOffsetX -= offsetToTranslate.X/ContentScale;
                ContentOffsetY -= offsetToTranslate.Y/ContentScale;
            }
            e.Handled = true;
        }

        void ZoomAndPanManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            // Makes manipulation positions and translations relative to this control.
            e.ManipulationContainer = this;
        }

        #region IScrollInfo Members

        public bool CanVerticallyScroll
        {
            get { return canVerticallyScroll; }
            set { canVerticallyScroll = value; }
        }

        public bool CanHorizontallyScroll
        {
            get { return canHorizontallyScroll; }
            set { canHorizontallyScroll = value; }
        }

        public double ExtentWidth
        {
            // Extent and offsets are reported to the scroll owner in pixels, which is content
            // units times ContentScale.
            get { return unScaledExtent.Width * ContentScale; }
        }

        public double ExtentHeight
        {
            get { return unScaledExtent.Height * ContentScale; }
        }

        public double ViewportWidth
        {
            get { return viewport.Width; }
        }
        
        public double ViewportHeight
        {
            get { return viewport.Height; }
        }

        public ScrollViewer ScrollOwner
        {
            get { return scrollOwner; }
            // Moves the PreviewKeyDown subscription from the old owner to the new one.
            set
            {
                if (object.Equals(scrollOwner, value))
                    return;

                if (scrollOwner != null)
                    scrollOwner.PreviewKeyDown -= ScrollOwnerKeyDown;

                scrollOwner = value;

                if (scrollOwner != null)
                    scrollOwner.PreviewKeyDown += ScrollOwnerKeyDown;
            }
        }

        /// <summary>
        /// Marks arrow keys handled so the ScrollViewer does not scroll with them, and passes every
        /// other key to this control's OnKeyDown.
        /// </summary>
        void ScrollOwnerKeyDown(object sender, KeyEventArgs e)
        {
            // ignore arrow keys
            if (e.Key == Key.Left
                || e.Key == Key.Right
                || e.Key == Key.Up
                || e.Key == Key.Down
                )
            {
                e.Handled = true;
                return;
            }

            OnKeyDown(e);
        }

        private bool canVerticallyScroll;
        private bool canHorizontallyScroll;
        private ScrollViewer scrollOwner;

        public double HorizontalOffset
        {
            get { return ContentOffsetX * ContentScale; }
        }

        public double VerticalOffset
        {
            get { return ContentOffsetY * ContentScale; }
        }

        bool disableScrollOffsetSync = false;

        /// <summary>
        /// Converts scroll-bar pixels to content units: 300 px at scale 1.5 gives an offset of 200.
        /// The guard flag stops the offset callback from invalidating the owner that made the call.
        /// </summary>
        public void SetHorizontalOffset(double offset)
        {
            if (disableScrollOffsetSync)
                return;
            try
            {
                disableScrollOffsetSync = true;
                ContentOffsetX = offset / ContentScale;
            }
            finally
            {
                disableScrollOffsetSync = false;
            }
        }

		public void SetVerticalOffset(double offset)
		{
            if (disableScrollOffsetSync)
                return;
            try
            {
                disableScrollOffsetSync = true;
                ContentOffsetY = offset / ContentScale;
            }
			finally
			{
				 disableScrollOffsetSync = false;
			}
		}

		public void LineUp()
		{
			// One line is a tenth of the visible content, and one page is the whole visible
			// content.
			ContentOffsetY -= ContentViewportHeight / 10 ;
		}

		public void LineDown()
		{
			ContentOffsetY += ContentViewportHeight / 10 ;
		}

		public void LineLeft()
		{
			ContentOffsetX -= ContentViewportWidth / 10;
		}

		public void LineRight()
		{
			ContentOffsetX += ContentViewportWidth / 10;
		}

		public void PageUp()
		{
			ContentOffsetY -= ContentViewportHeight ;
		}

		public void PageDown()
		{
			ContentOffsetY += ContentViewportHeight ;
		}

		public void PageLeft()
		{
			ContentOffsetX -= ContentViewportWidth;
		}

		public void PageRight()
		{
			ContentOffsetX += ContentViewportWidth;
		}

		public void MouseWheelDown()
		{
			// Wheel scrolling through IScrollInfo works only when IsMouseWheelScrollingEnabled is
			// set.
			if (IsMouseWheelScrollingEnabled)
				LineDown();
		}

		public void MouseWheelLeft()
		{
			if (IsMouseWheelScrollingEnabled)
				LineLeft();
		}

		public void MouseWheelRight()
		{
			if (IsMouseWheelScrollingEnabled)
				LineRight();
		}

		public void MouseWheelUp()
		{
			if (IsMouseWheelScrollingEnabled)
				LineUp();
		}

        /// <summary>
        /// Maps the rectangle into content coordinates. If it does not touch the visible region at
        /// all, the view animates to centre it. Partly visible rectangles and visuals outside the
        /// content are left alone, and the input rectangle is returned unchanged.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            if (content.IsAncestorOf(visual))
            { 
                GeneralTransform t = visual.TransformToAncestor(content);
                var renderedArea = t.TransformBounds(rectangle);

                if (!renderedArea.IntersectsWith(
                        new Rect(ContentOffsetX,ContentOffsetY,ContentViewportWidth,ContentViewportHeight)))
                    AnimatedSnapTo(new Point(renderedArea.X + renderedArea.Width / 2, renderedArea.Y + renderedArea.Height / 2));
            }
            return rectangle;
        }

        #endregion
        public ZoomAndPanControl()
        {
            // Preview events let the control handle input before the content's own elements see
            // it.
            PreviewMouseWheel += ZoomAndPanControlMouseWheel;
            PreviewMouseDown += ZoomAndPanControlMouseDown;
            PreviewMouseMove += ZoomAndPanControlMouseMove;
            PreviewMouseUp += ZoomAndPanControlMouseUp;

            ManipulationStarting += ZoomAndPanManipulationStarting;
            ManipulationDelta += ZoomAndPanManipulationDelta;

			// CompositionTarget.Rendering is a static event, so the chase handler is removed on
			// unload to stop it running and keeping the control referenced.
			Unloaded += (s, a) => StopSubjectFocusFollow();
		}

		private void HandleZoomModeChanged(VideoZoomModeEnum newValue, VideoZoomModeEnum oldValue)
		{
			// Mode changes during an animated zoom are dropped. Before the template is applied,
			// they are kept in pendingZoomMode.
			if (isAnimatingZoom)
			{
				return;
			}

			if (content == null)
			{
				pendingZoomMode = newValue;
				return;
			}

			ApplyZoomMode(newValue, oldValue);
		}

		private void ApplyZoomMode(VideoZoomModeEnum newValue, VideoZoomModeEnum oldValue)
        {
			// Leaving SubjectFocus ends any running chase.
			if (newValue != VideoZoomModeEnum.SubjectFocus)
			{
				StopSubjectFocusFollow();
			}

            switch (newValue)
            {
                case VideoZoomModeEnum.ZoomFill: // zoom to fill
                    ScaleToFill();
                    break;
                case VideoZoomModeEnum.ZoomFit: // zoom to fit
                    ScaleToFit();
                    break;
                case VideoZoomModeEnum.ZoomFree:
                    // Resetting Zoom here does not rescale, because VideoZoomMode is already
                    // ZoomFree when ZoomPropertyChanged runs, so the current framing is kept.
                    if (oldValue == VideoZoomModeEnum.ZoomFill)
                        Zoom = 1; // always start back at 1
                    break;
				case VideoZoomModeEnum.SubjectFocus:
					ApplySubjectFocusZoom(SubjectFocusRect);
					break;
			}
			}
	}
}
