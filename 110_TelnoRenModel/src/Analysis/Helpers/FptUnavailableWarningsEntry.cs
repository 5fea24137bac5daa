/*
 * Builds a warning entry that cannot be dismissed, from the frontal plane torque view's
 * unavailable reason, which is read once at construction. IsActive emits that single value: true
 * unless the reason is Available. The text explains which prerequisite is missing.
 */
using System;
using System.Reactive.Linq;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.Helpers
{
  /// <summary>
  /// Warning entry shown when the frontal plane torque view is unavailable.
  /// </summary>
  public sealed class FptUnavailableWarningsEntry : IWarningsStackEntry
  {
    private bool _isDisposed;

    public FptUnavailableWarningsEntry(IFrontalPlaneTorqueView view)
    {
      IsActive = Observable.Return(view.UnavailableReason != FptUnavailableReason.Available);
      CanDismiss = false;

      // Any reason other than the two listed, including Available, gives an empty text.
      WarningsText = view.UnavailableReason switch
      {
        FptUnavailableReason.MissingVisualsCalibration => "Frontal Plane Torque requires data visuals calibration\nCalibrate your Face On camera using the calibration wizard with force vectors enabled",
        FptUnavailableReason.MissingMotionCapture => "Frontal Plane Torque requires motion capture data\nEnable motion capture or open a take recorded with motion capture",
        _ => string.Empty
      };
    }

    #region IWarningsStackEntry

    /// <inheritdoc />
    public IObservable<bool> IsActive { get; }

    /// <inheritdoc />
    public bool CanDismiss { get; }

    /// <inheritdoc />
    public string WarningsText { get; }

    #endregion

    public void Dispose()
    {
      // The entry holds no resources, so a second Dispose call only returns early.
      if (_isDisposed)
      {
        return;
      }

      try { }
      finally
      {
        _isDisposed = true;
      }
    }
  }
}
