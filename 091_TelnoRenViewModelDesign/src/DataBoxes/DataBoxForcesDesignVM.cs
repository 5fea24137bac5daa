/*
 * Builds 100 synthetic force-plate samples and projects them into six time series for plots. Each
 * point's x comes from OxyPlot's TimeSpanAxis conversion of the sample time. Forces are plotted in
 * kilograms-force and moments in newton-metres. ExportPdf does nothing.
 */
using MelraLin.Collect.Core.ForcePlate;
using OxyPlot;
using OxyPlot.Axes;
using TelnoRen.ViewModel.Interfaces.DataBoxes;
using System;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace TelnoRen.ViewModel.Design.DataBoxes
{
  public class DataBoxForcesDesignVM : IDataBoxForcesVM
  {

    public int InvalidateFlag { get; } = 1;
    public double TimeMarkerValue { get; } = 1.0;

    public DataBoxForcesDesignVM()
    {
      var forces = new List<ForceSampleV2>();
      // Samples lie 10 ms apart, so sample times run from 0 to 990 ms.
      for (int i = 0; i < 100; i++)
      {
        var time = TimeSpan.FromMilliseconds(i * 10);
        // Gives ten sine cycles across the 100 samples, one every 10 samples (100 ms), with values
        // in [-1, 1]. For example, i = 0 gives 0.
        var noise = Math.Sin(i / 100.0 * 10 * 2 * Math.PI);
        // All six channels share the same noise on baselines of 1, 2 and 3 N and 4, 5 and 6 N·m.
        // The length value is zero for every sample.
        forces.Add(new ForceSampleV2(
          Force.FromNewtons(1 + noise),
          Force.FromNewtons(2 + noise),
          Force.FromNewtons(3 + noise),
          Torque.FromNewtonMeters(4 + noise),
          Torque.FromNewtonMeters(5 + noise),
          Torque.FromNewtonMeters(6 + noise),
          Length2d.Zero, time
        ));
      }

      // Conversion to kilograms-force scales each force by about 0.102, so the baseline of 1 N
      // plots near 0.1.
      ForceX = forces.Select(x => new DataPoint(TimeSpanAxis.ToDouble(x.Time), x.Fx.KilogramsForce)).ToList();
      ForceY = forces.Select(x => new DataPoint(TimeSpanAxis.ToDouble(x.Time), x.Fy.KilogramsForce)).ToList();
      ForceZ = forces.Select(x => new DataPoint(TimeSpanAxis.ToDouble(x.Time), x.Fz.KilogramsForce)).ToList();
      MomentX = forces.Select(x => new DataPoint(TimeSpanAxis.ToDouble(x.Time), x.Mx.NewtonMeters)).ToList();
      MomentY = forces.Select(x => new DataPoint(TimeSpanAxis.ToDouble(x.Time), x.My.NewtonMeters)).ToList();
      MomentZ = forces.Select(x => new DataPoint(TimeSpanAxis.ToDouble(x.Time), x.Mz.NewtonMeters)).ToList();
    }


    public IList<DataPoint> ForceX { get; }
    public IList<DataPoint> ForceY { get; }
    public IList<DataPoint> ForceZ { get; }
    public IList<DataPoint> MomentX { get; }
    public IList<DataPoint> MomentY { get; }
    public IList<DataPoint> MomentZ { get; }
    void IDataBoxForcesVM.ExportPdf(IPlotModel model)
    {
    }
  }
}
