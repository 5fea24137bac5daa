/*
 * Builds OxyPlot chart models that plot time series of body-motion and force-plate quantities
 * against time in seconds. Each public or internal factory method makes a new PlotModel, adds the
 * shared time axis from CreateTimeAxis as the horizontal axis, and adds a value axis with the
 * title and unit of the quantity. It then projects each input sample into one DataPoint per vector
 * component, one LineSeries per component. The series take their colours from AxisColor, so X, Y
 * and Z use the same colours in every chart. A horizontal line at zero is added last. Nothing is
 * cached or shared between calls, so each call returns an independent model that the caller owns.
 */
using System;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum;
using TelnoRen.ViewModel.Helpers;
using UnitsNet.Units;
using Annotation = OxyPlot.Annotations.Annotation;
using LineAnnotation = OxyPlot.Annotations.LineAnnotation;

namespace TelnoRen.ViewModel.Windows
{
    /// <summary>
    /// Stateless factory; every method builds and returns a fresh model, so callers may change the
    /// result without affecting other charts.
    /// </summary>
    public static class PlotModelFactory
    {
        /// <summary>
        /// Plots the three center-of-mass coordinates in meters. A null samples array makes the
        /// first Select throw ArgumentNullException. An empty array gives three series with no
        /// points.
        /// </summary>
        public static PlotModel CenterOfMass(AngularMomentumViewSample[] samples)
        {
            var plotModel = new PlotModel
            {
                Title = "Center of Mass"
            };

            // The time axis is added first and placed at the bottom. The value axis sets no
            // Position, so OxyPlot's default left placement applies.
            plotModel.Axes.Add(CreateTimeAxis());
            plotModel.Axes.Add(new LinearAxis { Title = "Position", Unit = "m" });

            // Each sample becomes the point (Time.TotalSeconds, component value); for example,
            // Time 0.25 s with CenterOfMass.X of 0.9 m gives (0.25, 0.9). WithPoints from the
            // helpers namespace receives the projection and returns the series that is added.
            plotModel.Series.Add(new LineSeries { Title = "CoM-X", Color = AxisColor.X }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.CenterOfMass.X.Meters))));
            plotModel.Series.Add(new LineSeries { Title = "CoM-Y", Color = AxisColor.Y }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.CenterOfMass.Y.Meters))));
            plotModel.Series.Add(new LineSeries { Title = "CoM-Z", Color = AxisColor.Z }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.CenterOfMass.Z.Meters))));
            // Adds a black reference line at zero so the sign of each component can be read at a
            // glance.
            plotModel.Annotations.Add(new LineAnnotation { Y = 0, Color = OxyColors.Black });

            return plotModel;
        }

        /// <summary>
        /// Same layout as CenterOfMass, but plots the acceleration vector converted to meters per
        /// second squared.
        /// </summary>
        internal static PlotModel Acceleration(AngularMomentumViewSample[] samples)
        {
            var plotModel = new PlotModel
            {
                Title = "CoM Acceleration"
            };

            plotModel.Axes.Add(CreateTimeAxis());
            // The unit string is only a label; the values are converted to m/s² in the projections
            // below, so the two must be kept in step.
            plotModel.Axes.Add(new LinearAxis { Title = "Acceleration", Unit = "m/s²" });

            plotModel.Series.Add(new LineSeries { Title = "Accel-X", Color = AxisColor.X }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.Acceleration.X.MetersPerSecondSquared))));
            plotModel.Series.Add(new LineSeries { Title = "Accel-Y", Color = AxisColor.Y }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.Acceleration.Y.MetersPerSecondSquared))));
            plotModel.Series.Add(new LineSeries { Title = "Accel-Z", Color = AxisColor.Z }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.Acceleration.Z.MetersPerSecondSquared))));
            plotModel.Annotations.Add(new LineAnnotation { Y = 0, Color = OxyColors.Black });

            return plotModel;
        }

        /// <summary>
        /// Plots the velocity vector in meters per second, with the same axis and series pattern as
        /// the other three-component charts.
        /// </summary>
        internal static PlotModel Velocity(AngularMomentumViewSample[] samples)
        {
            var plotModel = new PlotModel
            {
                Title = "CoM Velocity"
            };

            plotModel.Axes.Add(CreateTimeAxis());
            plotModel.Axes.Add(new LinearAxis { Title = "Speed", Unit = "m/s" });

            plotModel.Series.Add(new LineSeries { Title = "Vel-X", Color = AxisColor.X }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.Velocity.X.MetersPerSecond))));
            plotModel.Series.Add(new LineSeries { Title = "Vel-Y", Color = AxisColor.Y }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.Velocity.Y.MetersPerSecond))));
            plotModel.Series.Add(new LineSeries { Title = "Vel-Z", Color = AxisColor.Z }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.Velocity.Z.MetersPerSecond))));
            plotModel.Annotations.Add(new LineAnnotation { Y = 0, Color = OxyColors.Black });

            return plotModel;
        }

        /// <summary>
        /// Plots only the X and Y components of the center of pressure, so this chart has two
        /// series and no blue Z line.
        /// </summary>
        internal static PlotModel CenterOfPressure(AngularMomentumViewSample[] samples)
        {
            var plotModel = new PlotModel
            {
                Title = "Center of Pressure"
            };

            plotModel.Axes.Add(CreateTimeAxis());
            plotModel.Axes.Add(new LinearAxis { Title = "Position", Unit = "m" });

            // Reads CenterOfPressure from the angular-momentum samples; the overload below takes
            // plain two-dimensional time samples instead.
            plotModel.Series.Add(new LineSeries { Title = "CoP-X", Color = AxisColor.X }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.CenterOfPressure.X.Meters))));
            plotModel.Series.Add(new LineSeries { Title = "CoP-Y", Color = AxisColor.Y }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.CenterOfPressure.Y.Meters))));
            plotModel.Annotations.Add(new LineAnnotation { Y = 0, Color = OxyColors.Black });

            return plotModel;
        }

        /// <summary>
        /// Overload for TimeSample&lt;Length2d&gt; input, where the position sits in Data and has
        /// only X and Y. It differs from the other charts in its series titles and its red zero
        /// line.
        /// </summary>
        internal static PlotModel CenterOfPressure(TimeSample<Length2d>[] copViewSamples)
        {
            var plotModel = new PlotModel
            {
                Title = "Center of Pressure (TorbetroAnalysis)"
            };

            plotModel.Axes.Add(CreateTimeAxis());
            plotModel.Axes.Add(new LinearAxis { Title = "Position", Unit = "m" });

            // Each sample maps to (Time.TotalSeconds, Data.X in meters); for example, a sample at
            // 2 s with X of 0.05 m gives (2, 0.05).
            plotModel.Series.Add(new LineSeries { Title = "X", Color = AxisColor.X }.WithPoints(copViewSamples.Select(s => new DataPoint(s.Time.TotalSeconds, s.Data.X.Meters))));
            plotModel.Series.Add(new LineSeries { Title = "Y", Color = AxisColor.Y }.WithPoints(copViewSamples.Select(s => new DataPoint(s.Time.TotalSeconds, s.Data.Y.Meters))));
            // This zero line is red, the same colour as the X series from AxisColor, so the two
            // can look alike where X stays near zero.
            plotModel.Annotations.Add(new LineAnnotation { Y = 0, Color = OxyColors.Red });

            return plotModel;
        }

        /// <summary>
        /// Expression-bodied property, so every read builds a new Xyz: X is pure red, Y is pure
        /// green and Z is pure blue. Changing these values recolours every chart in the factory.
        /// </summary>
        public static Xyz<OxyColor> AxisColor => new Xyz<OxyColor>(
            OxyColor.FromRgb(255, 0, 0),
            OxyColor.FromRgb(0, 255, 0),
            OxyColor.FromRgb(0, 0, 255));

        /// <summary>
        /// Plots the per-component difference between center of mass and center of pressure in
        /// meters. The difference is read from the sample's CenterOfMassAndCenterOfPressureDelta
        /// and is not computed here.
        /// </summary>
        public static PlotModel CenterOfPressureAndCenterOfMassDelta(AngularMomentumViewSample[] samples)
        {
            var plotModel = new PlotModel
            {
                Title = "CoM and CoP Difference"
            };

            plotModel.Axes.Add(CreateTimeAxis());
            plotModel.Axes.Add(new LinearAxis { Title = "Position", Unit = "m" });

            // Series titles use the Δ character; the rendering font needs to support it for the
            // legend to show correctly.
            plotModel.Series.Add(new LineSeries { Title = "ΔCoM-CoP-X", Color = AxisColor.X }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.CenterOfMassAndCenterOfPressureDelta.X.Meters))));
            plotModel.Series.Add(new LineSeries { Title = "ΔCoM-CoP-Y", Color = AxisColor.Y }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.CenterOfMassAndCenterOfPressureDelta.Y.Meters))));
            plotModel.Series.Add(new LineSeries { Title = "ΔCoM-CoP-Z", Color = AxisColor.Z }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.CenterOfMassAndCenterOfPressureDelta.Z.Meters))));
            plotModel.Annotations.Add(new LineAnnotation { Y = 0, Color = OxyColors.Black });

            return plotModel;
        }

        /// <summary>
        /// Plots the body torque vector in newton-meters, with series titled Mx, My and Mz like the
        /// force-plate Torque chart.
        /// </summary>
        internal static PlotModel BodyTorque(AngularMomentumViewSample[] samples)
        {
            var plotModel = new PlotModel
            {
                Title = "Body Torque"
            };

            plotModel.Axes.Add(CreateTimeAxis());
            plotModel.Axes.Add(new LinearAxis { Title = "Body Torque", Unit = "N⋅m" });

            // Components come from the sample's Torque property, each converted to newton-meters
            // before plotting.
            plotModel.Series.Add(new LineSeries { Title = "Mx", Color = AxisColor.X }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.Torque.X.NewtonMeters))));
            plotModel.Series.Add(new LineSeries { Title = "My", Color = AxisColor.Y }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.Torque.Y.NewtonMeters))));
            plotModel.Series.Add(new LineSeries { Title = "Mz", Color = AxisColor.Z }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.Torque.Z.NewtonMeters))));
            plotModel.Annotations.Add(new LineAnnotation { Y = 0, Color = OxyColors.Black });

            return plotModel;
        }

        /// <summary>
        /// Plots angular momentum in kilogram square meters per second. The value axis also gets a
        /// Key equal to its title.
        /// </summary>
        internal static PlotModel AngularMomentum(AngularMomentumViewSample[] samples)
        {
            var plotModel = new PlotModel
            {
                Title = "CoM Angular Momentum"
            };

            plotModel.Axes.Add(CreateTimeAxis());
            // Key gives the axis an identifier that other OxyPlot elements can refer to. The
            // series below set no axis key, so they use the model's default axes.
            plotModel.Axes.Add(new LinearAxis { Key = "Angular Momentum", Title = "Angular Momentum", Unit = "kg·m²/s" });

            plotModel.Series.Add(new LineSeries { Title = "AMom-X", Color = AxisColor.X }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.AngularMomentum.X.KilogramsMeterSquaredPerSecond))));
            plotModel.Series.Add(new LineSeries { Title = "AMom-Y", Color = AxisColor.Y }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.AngularMomentum.Y.KilogramsMeterSquaredPerSecond))));
            plotModel.Series.Add(new LineSeries { Title = "AMom-Z", Color = AxisColor.Z }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.AngularMomentum.Z.KilogramsMeterSquaredPerSecond))));
            plotModel.Annotations.Add(new LineAnnotation { Y = 0, Color = OxyColors.Black });

            return plotModel;
        }

        /// <summary>
        /// Plots angular acceleration in degrees per second squared rather than radians, matching
        /// the unit label on its axis.
        /// </summary>
        internal static PlotModel AngularAcceleration(AngularMomentumViewSample[] samples)
        {
            var plotModel = new PlotModel
            {
                Title = "CoM Angular Acceleration"
            };

            plotModel.Axes.Add(CreateTimeAxis());
            plotModel.Axes.Add(new LinearAxis { Key = "Angular Acceleration", Title = "Angular Acceleration", Unit = "°/s²" });

            // The conversion happens per point; for example, π rad/s² is plotted as 180, because
            // one radian is 180/π degrees.
            plotModel.Series.Add(new LineSeries { Title = "AAccel-X", Color = AxisColor.X }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.AngularAcceleration.X.DegreesPerSecondSquared))));
            plotModel.Series.Add(new LineSeries { Title = "AAccel-Y", Color = AxisColor.Y }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.AngularAcceleration.Y.DegreesPerSecondSquared))));
            plotModel.Series.Add(new LineSeries { Title = "AAccel-Z", Color = AxisColor.Z }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.AngularAcceleration.Z.DegreesPerSecondSquared))));
            plotModel.Annotations.Add(new LineAnnotation { Y = 0, Color = OxyColors.Black });

            return plotModel;
        }

        /// <summary>
        /// Plots angular velocity in degrees per second, with a keyed value axis like the two
        /// angular charts above.
        /// </summary>
        internal static PlotModel AngularVelocity(AngularMomentumViewSample[] samples)
        {
            var plotModel = new PlotModel
            {
                Title = "CoM Angular Velocity"
            };

            plotModel.Axes.Add(CreateTimeAxis());
            plotModel.Axes.Add(new LinearAxis { Key = "Angular Velocity", Title = "Angular Velocity", Unit = "°/s" });

            // Each component is read from AngularVelocity and converted to degrees per second.
            plotModel.Series.Add(new LineSeries { Title = "AVel-X", Color = AxisColor.X }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.AngularVelocity.X.DegreesPerSecond))));
            plotModel.Series.Add(new LineSeries { Title = "AVel-Y", Color = AxisColor.Y }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.AngularVelocity.Y.DegreesPerSecond))));
            plotModel.Series.Add(new LineSeries { Title = "AVel-Z", Color = AxisColor.Z }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.AngularVelocity.Z.DegreesPerSecond))));
            plotModel.Annotations.Add(new LineAnnotation { Y = 0, Color = OxyColors.Black });

            return plotModel;
        }

        /// <summary>
        /// Plots the three angle components in degrees, without an axis key, unlike the angular
        /// velocity, acceleration and momentum charts.
        /// </summary>
        internal static PlotModel Angle(AngularMomentumViewSample[] samples)
        {
            var plotModel = new PlotModel
            {
                Title = "CoM Angle"
            };

            plotModel.Axes.Add(CreateTimeAxis());
            plotModel.Axes.Add(new LinearAxis { Title = "Angle", Unit = "°" });

            // Each angle component is converted to degrees before plotting, so a half-turn shows
            // as 180.
            plotModel.Series.Add(new LineSeries { Title = "Angle-X", Color = AxisColor.X }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.Angle.X.Degrees))));
            plotModel.Series.Add(new LineSeries { Title = "Angle-Y", Color = AxisColor.Y }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.Angle.Y.Degrees))));
            plotModel.Series.Add(new LineSeries { Title = "Angle-Z", Color = AxisColor.Z }.WithPoints(samples.Select(s => new DataPoint(s.Time.TotalSeconds, s.Angle.Z.Degrees))));
            plotModel.Annotations.Add(new LineAnnotation { Y = 0, Color = OxyColors.Black });

            return plotModel;
        }

        /// <summary>
        /// Returns a new axis on every call. An OxyPlot axis belongs to one model, so each chart
        /// gets its own instance.
        /// </summary>
        private static LinearAxis CreateTimeAxis() =>
            new LinearAxis
            {
                Title = "Time",
                Unit = "s",
                Position = AxisPosition.Bottom
            };

        /// <summary>
        /// Plots the force-plate forces Fx, Fy and Fz in newtons from the view's Data samples. The
        /// title names the device and the layout.
        /// </summary>
        public static PlotModel Forces(IForcePlateView fpView)
        {
            // Unlike the sample-array methods, this checks its argument up front, so a null view
            // fails before any model is built.
            if (fpView == null) throw new ArgumentNullException(nameof(fpView));

            // DeviceId and LayoutName are interpolated with their string forms; a null value
            // leaves that part of the title empty.
            var plotModel = new PlotModel
            {
                Title = $"Forces - {fpView.DeviceId} ({fpView.LayoutName})"
            };

            plotModel.Axes.Add(CreateTimeAxis());
            plotModel.Axes.Add(new LinearAxis { Title = "Forces", Unit = "N" });

            // Data is enumerated separately for each of the three series, so it should give the
            // same samples in the same order on each pass.
            plotModel.Series.Add(new LineSeries { Title = "Fx", Color = AxisColor.X }
                .WithPoints(fpView.Data.Select(s => new DataPoint(s.Time.TotalSeconds, s.Fx.Newtons))));

            plotModel.Series.Add(new LineSeries { Title = "Fy", Color = AxisColor.Y }
                .WithPoints(fpView.Data.Select(s => new DataPoint(s.Time.TotalSeconds, s.Fy.Newtons))));

            plotModel.Series.Add(new LineSeries { Title = "Fz", Color = AxisColor.Z }
                .WithPoints(fpView.Data.Select(s => new DataPoint(s.Time.TotalSeconds, s.Fz.Newtons))));

            plotModel.Annotations.Add(new LineAnnotation { Y = 0, Color = OxyColors.Black });

            return plotModel;
        }

        /// <summary>
        /// Same shape as Forces but plots the plate moments Mx, My and Mz in newton-meters. It also
        /// checks fpView for null before building the model.
        /// </summary>
        public static PlotModel Torque(IForcePlateView fpView)
        {
            if (fpView == null) throw new ArgumentNullException(nameof(fpView));

            var plotModel = new PlotModel
            {
                Title = $"Torque - {fpView.DeviceId} ({fpView.LayoutName})"
            };

            plotModel.Axes.Add(CreateTimeAxis());
            plotModel.Axes.Add(new LinearAxis { Title = "Torque", Unit = "N⋅m" });

            // Each moment is projected as (Time.TotalSeconds, value in newton-meters) and drawn
            // with the shared X, Y and Z colours.
            plotModel.Series.Add(new LineSeries { Title = "Mx", Color = AxisColor.X }
                .WithPoints(fpView.Data.Select(s => new DataPoint(s.Time.TotalSeconds, s.Mx.NewtonMeters))));

            plotModel.Series.Add(new LineSeries { Title = "My", Color = AxisColor.Y }
                .WithPoints(fpView.Data.Select(s => new DataPoint(s.Time.TotalSeconds, s.My.NewtonMeters))));

            plotModel.Series.Add(new LineSeries { Title = "Mz", Color = AxisColor.Z }
                .WithPoints(fpView.Data.Select(s => new DataPoint(s.Time.TotalSeconds, s.Mz.NewtonMeters))));

            // The zero reference line is added after all series, matching every other chart in the
            // factory.
            plotModel.Annotations.Add(new LineAnnotation { Y = 0, Color = OxyColors.Black });

            return plotModel;
        }
    }
}
