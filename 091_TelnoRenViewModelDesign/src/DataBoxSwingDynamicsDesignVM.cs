/*
 * Returns constant swing-timing values, none of them settable. A back swing of 633 ms plus a down
 * swing of 289 ms gives the 922 ms total, and the computed ratios read those durations, so editing
 * one duration changes every ratio built on it.
 */
using System;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Settings.Gui;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;
public sealed class DataBoxSwingDynamicsDesignVM : BaseDataBoxDesignVM, IDataBoxSwingDynamicsVM {
    public bool IsInvalidData => false;

    public bool IsBookmarksNotSet => false;

    public TimeSpan TotalSwingDuration => 922.ms();

    public TimeSpan BackSwingDuration => 633.ms();

    public TimeSpan DownSwingDuration => 289.ms();

    /// <summary>
    /// Hard-coded, not computed from the durations like the other ratios.
    /// </summary>
    public double BackSwingRatioToDownSwing => 2.2123124123;

    /// <summary>
    /// 289 / 633 gives about 0.457.
    /// </summary>
    public double DownSwingRatioToBackSwing => DownSwingDuration.TotalMilliseconds / BackSwingDuration.TotalMilliseconds;

    public double SpeedRatio => .212413123;

    /// <summary>
    /// 289 / 922 is about 0.313, and together with BackSwingRatioToBriteTix (about 0.687) it adds
    /// up to 1.
    /// </summary>
    public double DownSwingRatioToBriteTix => DownSwingDuration.TotalMilliseconds / TotalSwingDuration.TotalMilliseconds;

    public TimeSpan BackSwingPosition => 533.ms();

    public TimeSpan DownSwingPosition => 100.ms();

    public double BackSwingRatioToBriteTix =>
        BackSwingDuration.TotalMilliseconds / TotalSwingDuration.TotalMilliseconds;

}
