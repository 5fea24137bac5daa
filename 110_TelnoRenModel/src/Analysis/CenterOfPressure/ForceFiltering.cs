/*
 * Smooths force plate recordings with a low-pass FIR filter that is run forward and then backward
 * over each signal, so the output lines up in time with the input. Samples are split into seven
 * arrays (time, three forces, three moments); each force and moment channel is filtered on its
 * own, and the results are joined back into ForceSample values with the original times. For
 * synchronized multi-device data, the same is done for each layout slot across all time indices,
 * and the result is then rebuilt per time index. One filter object serves all six channels and is
 * reset after each one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MathNet.Filtering.FIR;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToForce;
using UnitsNet.NumberExtensions.NumberToTorque;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.CenterOfPressure;

internal static class ForceFiltering
{
    public record struct LowpassFilterConfig(int SampleRate, int Cutoff, int Order)
    {
        /// <summary>
        /// Default CoP settings: sample rate 1000, cutoff 15, order 4. The rate is used as given
        /// and is not worked out from the sample times.
        /// </summary>
        public static LowpassFilterConfig DefaultCoPFilter { get; } = new LowpassFilterConfig(
            1000,
            15,
            4
        );
    }

    public static IReadOnlyList<SynchronizedForceSamples> Lowpass(
        IReadOnlyList<SynchronizedForceSamples> forceSamples,
        LowpassFilterConfig filterConfig)
    {
        // Empty input returns early, before the first sample is read for the layout count.
        if (forceSamples.Count == 0)
        {
            return [];
        }

        var first = forceSamples[0];
        // Every time sample must hold at least as many layout entries as the first one, because
        // the loops below index each slot up to this count.
        var layoutCount = first.Count;

        // For each layout, extract its force signal across all time samples,
        // filter it, and collect the results.
        var filteredPerLayout = new IReadOnlyList<ForceSample>[layoutCount];
        // Reshapes the data from time-major to layout-major order, so each device's signal is
        // filtered as one continuous series.
        for (int i = 0; i < layoutCount; i++)
        {
            int n = forceSamples.Count;
            var forceSampleArray = new ForceSample[n];
            for (int j = 0; j < n; j++)
            {
                forceSampleArray[j] = forceSamples[j][i].Force;
            }

            ExtractForceSampleArrays(
                forceSampleArray,
                out var t, out var fx, out var fy, out var fz, out var mx, out var my, out var mz);
            filteredPerLayout[i] = Lowpass(t, fx, fy, fz, mx, my, mz, filterConfig);
        }

        // Reconstruct SynchronizedForceSamples per time index
        var result = new SynchronizedForceSamples[forceSamples.Count];
        // Rebuilds each time index from the filtered force, keeping the original time, layout
        // setting, device id and anchor.
        for (int j = 0; j < forceSamples.Count; j++)
        {
            var syncSample = forceSamples[j];
            var layouts = new ForceSampleWithLayout[layoutCount];
            for (int i = 0; i < layoutCount; i++)
            {
                var filteredForce = filteredPerLayout[i][j];
                layouts[i] = new ForceSampleWithLayout(
                    filteredForce,
                    syncSample[i].LayoutDeviceId,
                    syncSample[i].LayoutAnchor);
            }

            result[j] = new SynchronizedForceSamples(
                syncSample.Time,
                syncSample.DeviceLayoutSetting,
                layouts);
        }

        return result;
    }


    public static IReadOnlyList<ForceSample> Lowpass(
        TimeSpan[] t,
        double[] fx,
        double[] fy,
        double[] fz,
        double[] mx,
        double[] my,
        double[] mz,
        LowpassFilterConfig filterConfig)
    {
        // MathNet takes a half order, so Order >> 1 turns the default 4 into 2; a DC gain of 1
        // keeps a constant force at its level.
        var c = MathNet.Filtering.FIR.FirCoefficients.LowPass(filterConfig.SampleRate, filterConfig.Cutoff, 1, filterConfig.Order >> 1);
        var onlineFilter = new OnlineFirFilter(c);

        // The six channels share one filter instance, and FilterZeroPhaseDelay resets it after
        // each channel, so history from fx does not carry into fy.
        var fxFiltered = FilterZeroPhaseDelay(onlineFilter, fx);
        var fyFiltered = FilterZeroPhaseDelay(onlineFilter, fy);
        var fzFiltered = FilterZeroPhaseDelay(onlineFilter, fz);
        var mxFiltered = FilterZeroPhaseDelay(onlineFilter, mx);
        var myFiltered = FilterZeroPhaseDelay(onlineFilter, my);
        var mzFiltered = FilterZeroPhaseDelay(onlineFilter, mz);
        
        var samples = new ForceSample[t.Length];
        // The output length follows t, so every channel array must be at least as long as t.
        for (int i = 0; i < t.Length; i++)
        {
            samples[i] = new ForceSample(
                fxFiltered[i].Newtons(),
                fyFiltered[i].Newtons(),
                fzFiltered[i].Newtons(),
                mxFiltered[i].NewtonMeters(),
                myFiltered[i].NewtonMeters(),
                mzFiltered[i].NewtonMeters(),
                t[i]);
        }
        
        return samples;
    }

    public static IReadOnlyList<ForceSample> Lowpass(
        IReadOnlyList<ForceSample> forceData,
        LowpassFilterConfig filterConfig)
    {
        ExtractForceSampleArrays(forceData,
            out var t, out var fx, out var fy, out var fz, out var mx, out var my, out var mz);

        return Lowpass(t, fx, fy, fz, mx, my, mz, filterConfig);
    }

    private static void ExtractForceSampleArrays(
        IReadOnlyList<ForceSample> samples,
        out TimeSpan[] t,
        out double[] fx,
        out double[] fy,
        out double[] fz,
        out double[] mx,
        out double[] my,
        out double[] mz)
    {
        var count = samples.Count;
        t = new TimeSpan[count];
        fx = new double[count];
        fy = new double[count];
        fz = new double[count];
        mx = new double[count];
        my = new double[count];
        mz = new double[count];

        for (var i = 0; i < count; i++)
        {
            var sample = samples[i];
            t[i] = sample.Time;
            fx[i] = sample.Fx.Newtons;
            fy[i] = sample.Fy.Newtons;
            fz[i] = sample.Fz.Newtons;
            mx[i] = sample.Mx.NewtonMeters;
            my[i] = sample.My.NewtonMeters;
            mz[i] = sample.Mz.NewtonMeters;
        }
    }
    
    private static double[] FilterZeroPhaseDelay(
        OnlineFirFilter onlineFilter,
        double[] data)
    {
        // This first pass runs forward; the name reversed fits only after the next line flips the
        // array.
        double[] reversed = onlineFilter.ProcessSamples(data);
        Array.Reverse(reversed);
        // Filtering the flipped signal and flipping it back cancels the delay added by the forward
        // pass, and the filter's attenuation is applied twice.
        double[] filteredData = onlineFilter.ProcessSamples(reversed);
        Array.Reverse(filteredData);

        // Clears the filter's history so the next channel starts empty.
        onlineFilter.Reset();

        return filteredData;
    }
}
