/*
 * Estimates the speed and acceleration at one sample of a scalar time series from its previous and
 * next neighbours, using finite differences measured per tick.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace TelnoRen.Model.Interfaces.Analysis;

public sealed class AnalyzeInfo1D
{
    public double Acceleration { get; }
    public double Element { get; set; }
    public double Speed { get; }
    public TimeSpan Time { get; set; }

    /// <summary>
    /// Used only by Clone to copy already computed values without needing neighbour samples.
    /// </summary>
    AnalyzeInfo1D(double value, TimeSpan time, double speed, double acceleration)
    {
        Element = value;
        Time = time;
        Speed = speed;
        Acceleration = acceleration;
    }

    public AnalyzeInfo1D(TimeSample<double> current, TimeSample<double> previous, TimeSample<double> next)
    {
        // Strictly increasing times keep both tick intervals positive, so the divisions below
        // never divide by zero.
        if(current.Time <= previous.Time || current.Time >= next.Time)
        {
            throw new AnalysisException("previous.Time, time and next.Time must be inequal and non-decreasing in order to calculate speed and acceleration.");
        }

        var previousNext = next.Time - current.Time;
        var currentPrevious = current.Time - previous.Time;

        var speedPrevious = (current.Data - previous.Data) / currentPrevious.Ticks;
        var speedNext = (next.Data - current.Data) / previousNext.Ticks;

        Time = current.Time;
        Element = current.Data;
        // Example: samples (0 ticks, 0), (10, 10), (20, 30) give slopes 1 and 2, so speed is 1.5
        // per tick and acceleration is (2 − 1) / 10 = 0.1.
        Speed = (speedPrevious + speedNext) / 2;
        Acceleration = (speedNext - speedPrevious) / previousNext.Ticks;
    }

    public AnalyzeInfo1D Clone() => new(Element, Time, Speed, Acceleration);
}
