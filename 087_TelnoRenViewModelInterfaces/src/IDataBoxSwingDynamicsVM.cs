/*
 * Declares swing timing results for a data box. It gives backswing and downswing durations and
 * positions as TimeSpan values, the total swing duration, several double ratios including a speed
 * ratio, and two flags for bookmarks not being set and for invalid data.
 */
using UnitsNet;
using ReactiveUI;
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IDataBoxSwingDynamicsVM
        : IDataBoxVM
        , IReactiveObject
        , IDisposable
    {
        TimeSpan BackSwingDuration { get; }

        TimeSpan BackSwingPosition { get; }

        double BackSwingRatioToDownSwing { get; }

        double BackSwingRatioToBriteTix { get; }

        TimeSpan DownSwingDuration { get; }

        TimeSpan DownSwingPosition { get; }

        double DownSwingRatioToBackSwing { get; }

        double DownSwingRatioToBriteTix { get; }

        bool IsBookmarksNotSet { get; }

        bool IsInvalidData { get; }

        double SpeedRatio { get; }

        TimeSpan TotalSwingDuration { get; }
    }
}
