using DynamicData;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces.DataBoxes;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

/// <summary>
/// Represents the view model for center of pressure dot visualization in live analysis scenarios.
/// </summary>
/// <remarks>This class extends the base center of pressure dots view model and is specifically designed for use
/// cases where analysis data is streamed in real time. It manages the lifecycle of internal reactive resources and
/// ensures they are properly disposed when the view model is no longer in use. Integrate this view model with user
/// interface components that need to display live center of pressure dot data, such as dashboard controls or real-time
/// monitoring overlays.</remarks>
/// <param name="guiSettings">The application settings to use for customizing the behavior of the view model. Cannot be null.</param>
/// <param name="analysis">The analysis data source providing live center of pressure dot information. Cannot be null.</param>
/// <param name="schedulers">The schedulers used for asynchronous operations and UI thread marshaling. Cannot be null.</param>
/// <param name="zIndex">The rendering order index of the dot on the display surface. Higher values are drawn above lower ones.</param>
public sealed class CenterOfPressureDotsLiveVM : CenterOfPressureDotsBaseVM, IDisposable
{
    private bool _isDisposed = false;
    private readonly ObservableAsPropertyHelper<ICopPerFootData> _dataProp;
    private readonly ObservableAsPropertyHelper<RectWithUnits> _boundsProp;
    private readonly DisposableGroup _cd = [];

    /// <inheritdoc/>
    public CenterOfPressureDotsLiveVM(
        GuiSettings guiSettings,
        IAnalysisEntryPressureAndStanceLive analysis,
        ISchedulers schedulers,
        int zIndex)
        : base(guiSettings)
    {
        // Checked again here because base(guiSettings) runs first and already throws on null; this
        // check only matters if the base call changes.
        ArgumentNullException.ThrowIfNull(guiSettings);
        ArgumentNullException.ThrowIfNull(analysis);
        ArgumentNullException.ThrowIfNull(schedulers);

        // The base constructor is called without zIndex, so it would stay 0 without this
        // assignment.
        ZIndex = zIndex;

        // CombineLatest waits until both CoPView and Sport have produced a value, then re-emits
        // whenever either changes.
        var dataPropChanged = analysis.CoPView
                                .CombineLatest(analysis.Sport,
                (copViewOpt, sport) =>
                {
                    //If no pressure data, just yield early as there is no data to display
                    if (!copViewOpt.HasValue)
                        return default;   //Returns tuple of two nulls!
                    else
                        return (copViewOpt.Value, sport);
                })
                .Where(tuple =>
                {
                    // A default tuple, with no CoP view and sport equal to default, is dropped. If
                    // a sport is set, an empty CoP view still passes through so Data can be
                    // cleared to null.
                    var (copView, sport) = tuple;
                    return copView is not null ||
                           sport != default; //Anything but SportEnum.None
                })
                .Select((tuple) =>
                {
                    var (copView, sport) = tuple;
                    // This null reaches Data, and it makes Bounds fall back to a default rect.
                    if (copView is null)
                        return null;

                    // Only the newest sample is shown; LastOrDefault gives the element default
                    // when CopSamples is empty.
                    var sample = copView.CopSamples.LastOrDefault();
                    return new CopPerFootData(sample, false, copView.AreaRect, sport);
                }
                );

        // Updates are marshalled to the UI dispatcher, and change notifications for Data are
        // raised there.
        _dataProp = dataPropChanged.ToProperty(this, vm => vm.Data, scheduler: schedulers.UiDispatcher);

        // This is a second subscription to the same cold chain, so the CombineLatest pipeline runs
        // once for Data and once for Bounds.
        var bounds = dataPropChanged.Select((ICopPerFootData? v) => v?.AreaRect ?? default)
            .Catch((Exception e) =>
                            {
                                Log.VM.Error(e, "Error when determining the bounds to use");
                                // After an error the bounds stream ends quietly, and Bounds keeps
                                // its last value for the rest of this instance's life.
                                return Observable.Empty<RectWithUnits>();
                            })
             ;

        _boundsProp = bounds.ToProperty(this, vm => vm.Bounds, scheduler: schedulers.UiDispatcher);
    }


    #region Dispose

    /// <summary>
    /// Releases all resources used by the current instance.
    /// </summary>
    /// <remarks>After calling Dispose, the object should not be used. This method is typically called
    /// when the instance is no longer needed to free system resources.</remarks>
    public void Dispose()
    {
        // Extra calls do nothing.
        if (_isDisposed)
            return;

        try
        {
            _boundsProp.Dispose();
            _dataProp.Dispose();
            _cd.Dispose();
        }
        finally
        {
            // Set in finally so a throwing Dispose is never retried and does not dispose the
            // helpers twice.
            _isDisposed = true;
        }
    }


    #endregion

    public override RectWithUnits Bounds => _boundsProp.Value;

    public override ICopPerFootData Data => _dataProp.Value;
}
