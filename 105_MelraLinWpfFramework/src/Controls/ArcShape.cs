/*
 * Draws an elliptical arc from StartAngle to EndAngle, in degrees, inside the element's render
 * size. The arc is turned by OriginRotationDegrees and mirrored vertically according to Direction.
 * DefiningGeometry rebuilds one reused StreamGeometry each time it is read, and the AffectsRender
 * properties make a change to any of them trigger a redraw. Setting TargetEndAngle does not draw
 * anything itself; it starts an eased animation of EndAngle toward the new value.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using MelraLin.WpfFramework.Helpers;

namespace MelraLin.WpfFramework.Controls
{
 public sealed class ArcShape : Shape
 {
 public static readonly DependencyProperty StartAngleProperty = For<ArcShape>.Register(
 v => v.StartAngle,
 0.0,
 FrameworkPropertyMetadataOptions.AffectsRender);

 public static readonly DependencyProperty EndAngleProperty = For<ArcShape>.Register(
 v => v.EndAngle,
 90.0,
 FrameworkPropertyMetadataOptions.AffectsRender);

 /// <summary>
 /// This property has plain metadata and no render flag, because its only effect is to start the
 /// EndAngle animation in OnTargetEndAngleChanged.
 /// </summary>
 public static readonly DependencyProperty TargetEndAngleProperty = DependencyProperty.Register(
 "TargetEndAngle", typeof(double), typeof(ArcShape),
 new PropertyMetadata(0.0, OnTargetEndAngleChanged));

 public static readonly DependencyProperty AnimationDurationProperty = DependencyProperty.Register(
 "AnimationDuration", typeof(Duration), typeof(ArcShape),
 new PropertyMetadata(new Duration(TimeSpan.FromMilliseconds(150))));

 public static readonly DependencyProperty DirectionProperty = For<ArcShape>.Register(
 v => v.Direction,
 SweepDirection.Clockwise,
 FrameworkPropertyMetadataOptions.AffectsRender);

 public static readonly DependencyProperty OriginRotationDegreesProperty = For<ArcShape>.Register(
 v => v.OriginRotationDegrees,
 270.0,
 FrameworkPropertyMetadataOptions.AffectsRender);

 public double StartAngle
 {
 get => (double)(GetValue(StartAngleProperty) ?? 0.0);
 set => SetValue(StartAngleProperty, value);
 }

 public double EndAngle
 {
 get => (double)(GetValue(EndAngleProperty) ?? 0.0);
 set => SetValue(EndAngleProperty, value);
 }

 public double TargetEndAngle
 {
 get => (double)GetValue(TargetEndAngleProperty);
 set => SetValue(TargetEndAngleProperty, value);
 }

 public Duration AnimationDuration
 {
 get => (Duration)GetValue(AnimationDurationProperty);
 set => SetValue(AnimationDurationProperty, value);
 }

 private static void OnTargetEndAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
 {
 if (d is ArcShape shape)
 {
 var target = (double)e.NewValue;
 // With no From set, the ease-out animation starts from the current EndAngle, even one still
 // moving. Because WPF animations hold their final value, it then overrides any local value set on
 // EndAngle later.
 var anim = new DoubleAnimation
 {
 To = target,
 Duration = shape.AnimationDuration,
 EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
 };
 // Animate the EndAngle property directly
 shape.BeginAnimation(EndAngleProperty, anim);
 }
 }

 public SweepDirection Direction
 {
 get => (SweepDirection)(GetValue(DirectionProperty) ?? SweepDirection.Counterclockwise);
 set => SetValue(DirectionProperty, value);
 }

 public double OriginRotationDegrees
 {
 get => (double)(GetValue(OriginRotationDegreesProperty) ?? 0.0);
 set => SetValue(OriginRotationDegreesProperty, value);
 }

 readonly StreamGeometry _geom = new StreamGeometry();

 protected override Geometry DefiningGeometry => GetArcGeometry();

 StreamGeometry GetArcGeometry()
 {
 // Taking min and max keeps the figure going from the smaller angle to the larger one, whichever
 // of the two properties holds the larger value.
 var start = PointAtAngle(Math.Min(StartAngle, EndAngle), Direction);
 var end = PointAtAngle(Math.Max(StartAngle, EndAngle), Direction);

 var size = new Size(
 Math.Max(0, (RenderSize.Width - StrokeThickness) / 2),
 Math.Max(0, (RenderSize.Height - StrokeThickness) / 2));

 // ArcTo with two endpoints and a size still has two candidate arcs, so a span over 180 degrees
 // must ask for the large one. For example, 0 to 270 sets the flag, and 0 to 90 does not.
 var isLargeArc = Math.Abs(EndAngle - StartAngle) > 180.0;

 _geom.Clear();
 using (var ctx = _geom.Open())
 {
 ctx.BeginFigure(start, false, false);
 ctx.ArcTo(end, size, 0, isLargeArc, Direction, true, false);
 }

 // The points were computed in a rectangle shrunk by the stroke thickness, so this shift of half a
 // stroke centres the stroke inside RenderSize.
 _geom.Transform = new TranslateTransform(StrokeThickness / 2, StrokeThickness / 2);
 return _geom;
 }

 Point PointAtAngle(double angle, SweepDirection sweep)
 {
 // With the default 270-degree origin and Clockwise direction, angle 0 gives a point at x =
 // radiusX and y = 0, which is top centre. Angle 90 gives x = 2·radiusX and y = radiusY, which is
 // the right middle.
 var angleRad = (angle + OriginRotationDegrees) * (Math.PI / 180);
 var radiusX = (RenderSize.Width - StrokeThickness) / 2;
 var radiusY = (RenderSize.Height - StrokeThickness) / 2;

 var x = radiusX + radiusX * Math.Cos(angleRad);
 var y = radiusY * Math.Sin(angleRad);

 // For Counterclockwise, y is mirrored about the horizontal centre line, so the same angle lands
 // on the opposite half of the ellipse.
 if (sweep == SweepDirection.Counterclockwise)
 {
 y = radiusY - y;
 }
 else
 {
 y = radiusY + y;
 }

 return new Point(x, y);
 }
 }
}
