/*
 * Renders the two per-foot centre-of-pressure points, reading Data afresh on every WPF redraw. Pen
 * and size values are cached in fields by UpdatePreCalc, which runs when the render size changes
 * or any of the three brushes changes, and lazily from OnRender if it has not run yet. A change of
 * Data only triggers a redraw, because the cached sizes depend on the height and the pens on the
 * brushes, not on the data.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.WpfFramework.Helpers;
using MotionCatalyst.Present.Utilities;
using TelnoRen.ViewModel.Interfaces.DataBoxes;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace MotionCatalyst.Present.UserControls.DataBoxes.CenterOfPressure.PressureData
{
    /// <summary>
    /// Draws each foot's centre of pressure as a circle, with a line joining the two when both feet
    /// are present. Positions are taken relative to the centre of Data.AreaRect and scaled to the
    /// render size.
    /// </summary>
    public sealed class CopPerFootVisualHost : FrameworkElement
    {
        /// <summary>
        /// Each brush property reruns UpdatePreCalc on change, because the cached pens capture the
        /// brush value at creation; AffectsRender then redraws with the new pens.
        /// </summary>
        public static readonly DependencyProperty CopCircleStrokeBrushProperty
        = For<CopPerFootVisualHost>.Register(v => v.CopCircleStrokeBrush, new SolidColorBrush(Colors.Black),
            FrameworkPropertyMetadataOptions.AffectsRender,
            (o, _) => o.UpdatePreCalc(o.RenderSize));

        public static readonly DependencyProperty CopPerFootFillBrushProperty
            = For<CopPerFootVisualHost>.Register(v => v.CopPerFootFillBrush, new SolidColorBrush(Colors.LightGray),
                FrameworkPropertyMetadataOptions.AffectsRender,
                (o, _) => o.UpdatePreCalc(o.RenderSize));

        /// <summary>
        /// No change callback here: the cached sizes and pens do not depend on the data, so a
        /// redraw is enough.
        /// </summary>
        public static readonly DependencyProperty DataProperty
            = For<CopPerFootVisualHost>.Register(v => v.Data, (ICopPerFootData)null,
                FrameworkPropertyMetadataOptions.AffectsRender);

        public static readonly DependencyProperty LineBetweenCopPerFootBrushProperty
            = For<CopPerFootVisualHost>.Register(v => v.LineBetweenCopPerFootBrush, new SolidColorBrush(Colors.Gray),
                FrameworkPropertyMetadataOptions.AffectsRender,
                (o, _) => o.UpdatePreCalc(o.RenderSize));

        /// <summary>
        /// Raw point size and stroke thickness from the shared centre-of-pressure helper for the
        /// current height; they are kept only to derive the per-foot values.
        /// </summary>
        private double _pointSize;
        private double _strokeThickness;
        private Pen _linePen;
        /// <summary>
        /// Per-foot stroke thickness and circle radius, each 70% of the helper's values;
        /// _perFootCopSize stays 0 until UpdatePreCalc first runs.
        /// </summary>
        private double _perFootCopStrokeThickness;
        private double _perFootCopSize;
        private Pen _ellipseStrokePen;

        [Category("Appearance")]
        public Brush CopCircleStrokeBrush
        {
            get => (Brush)GetValue(CopCircleStrokeBrushProperty);
            set => SetValue(CopCircleStrokeBrushProperty, value);
        }

        [Category("Appearance")]
        public Brush CopPerFootFillBrush
        {
            get => (Brush)GetValue(CopPerFootFillBrushProperty);
            set => SetValue(CopPerFootFillBrushProperty, value);
        }

        public ICopPerFootData Data
        {
            get => (ICopPerFootData)GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        [Category("Appearance")]
        public Brush LineBetweenCopPerFootBrush
        {
            get => (Brush)GetValue(LineBetweenCopPerFootBrushProperty);
            set => SetValue(LineBetweenCopPerFootBrushProperty, value);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (Data is null)
                return;

            var leftCopInMm = Data.LeftFootCop;
            var rightCopInMm = Data.RightFootCop;
            var renderSize = RenderSize;

            // Both conditions hold only before UpdatePreCalc has ever run, since afterwards
            // _linePen is set; this covers a first render with no prior size or brush change.
            if (Math.Abs(_perFootCopSize) < 0.01 && _linePen is null)
            {
                UpdatePreCalc(renderSize);
            }

            DrawCopPerFoot(dc, leftCopInMm, rightCopInMm, renderSize);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdatePreCalc(sizeInfo.NewSize);
        }

        private void UpdatePreCalc(Size size)
        {
            // Only the point size and stroke thickness are used from the helper; its other outputs
            // are discarded.
            CenterOfPressureTrace.DrawingHelpers.GetCopSizes(size.Height, out _pointSize, out _, out _, out _, out _strokeThickness);

            // Example: a helper point size of 10 and stroke of 2 give a per-foot radius of 7 and a
            // stroke of 1.4.
            _perFootCopStrokeThickness = 0.7 * _strokeThickness;
            _perFootCopSize = 0.7 * _pointSize;

            _linePen = new Pen(LineBetweenCopPerFootBrush, _perFootCopStrokeThickness);
            _linePen.Freeze(); // for performance
            // Uses the same thickness as the line pen, so the circle outlines match the joining
            // line.
            _ellipseStrokePen = new Pen(CopCircleStrokeBrush, _perFootCopStrokeThickness);
        }

        private void DrawCopCircle(DrawingContext dc, Length2d position, double pointSize, Size renderSize)
        {
            var center = PositionToPixels(position, renderSize);
            // pointSize is passed as both radii, so the drawn circle's diameter is twice
            // _perFootCopSize.
            dc.DrawEllipse(CopPerFootFillBrush, _ellipseStrokePen, center, pointSize, pointSize);
        }

        private void DrawCopPerFoot(DrawingContext dc,
                                    Length2d? leftFootCop, Length2d? rightFootCop,
                                    Size renderSize)
        {
            // The joining line needs both feet and is drawn before the circles so they cover its
            // ends; when only one foot has a value, just that circle is drawn.
            if (leftFootCop.HasValue &&
                rightFootCop.HasValue)
            {
                dc.DrawLine(_linePen,
                            PositionToPixels(leftFootCop.Value, renderSize),
                            PositionToPixels(rightFootCop.Value, renderSize));
            }

            if (leftFootCop is not null)
                DrawCopCircle(dc, leftFootCop.Value, _perFootCopSize, renderSize);

            if (rightFootCop is not null)
                DrawCopCircle(dc, rightFootCop.Value, _perFootCopSize, renderSize);
        }

        private Point PositionToPixels(Length2d positionRelativeToAreaCenter, Size renderSize)
        {
            // Data is non-null here because this path is reached only from OnRender after its null
            // check; the mapping uses Data.AreaRect and the current render size.
            return PixelHelper.PositionToPixels(positionRelativeToAreaCenter, Data.AreaRect, renderSize);
        }
    }
}
