/*
 * A dismissable warning whose IsActive is true whenever the centre-of-pressure stream has no value
 * or reports that nobody is standing on the plate.
 */
using System;
using System.Reactive.Linq;
using MelraLin.Utils.Extensions.ObservableSelect;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.Helpers;

/// <summary>
/// Represents a warning that is active when no person is detected on the plate.
/// </summary>
public sealed class NoPersonOnPlateWarningsEntry(
    ICenterOfPressureAnalysis centerOfPressureAnalysis
) : IWarningsStackEntry, IDisposable
{
    private bool _isDisposed;

    /// <inheritdoc />
    public IObservable<bool> IsActive { get; } = centerOfPressureAnalysis.CenterOfPressure.SelectOpt(cop => cop.IsPersonStandingOnTop).Select(optional => !optional.HasValue || !optional.Value);

    public bool CanDismiss { get; } = true;

    public string WarningsText => "No person was detected on the plate\nEnsure the person is on the plate from the beginning of the capture";
    
    /// <summary>
    /// Only sets the flag; this class never subscribes to IsActive itself, so that observable keeps
    /// working after disposal.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            // Nothing to dispose.
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
