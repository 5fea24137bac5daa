/*
 * Builds the playback view model for a centre-of-pressure trace: it turns the analysis entry's
 * bookmark, CoP view and sport streams into trace visual data and a bounding rectangle for the
 * view to bind to. The three streams are combined, and each change is handled on the default
 * scheduler by OnPlaybackDataChanged, which cuts the CoP samples to the visible bookmark window
 * and labels the trace for the sport. One shared, replayed pipeline feeds both the Data and Bounds
 * properties, and each stage drops or resets values once this view model or the analysis entry is
 * disposed. Errors are logged and end the affected stream instead of propagating.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core.Playback;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces;
using System.Linq.Expressions;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using MelraLin.TimeLine;
using MelraLin.Utils.Profiling;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using MelraLin.ObvaNex.Dto;
using MelraLin.DomainModel.Core;
using SportEnum = MelraLin.DomainModel.Core.SportEnum;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MoreLinq;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class CenterOfPressureTracePlaybackVM : CenterOfPressureTraceBaseVM
{
    private readonly ObservableAsPropertyHelper<RectWithUnits> _boundsProp;
    private readonly ObservableAsPropertyHelper<CenterOfPressureTraceVisualData> _dataProp;
    /// <summary>
    /// Holds extra subscriptions so that they are released together in Dispose.
    /// </summary>
    private readonly DisposableGroup _cd = new();
    /// <summary>
    /// Read by the pipeline lambdas on scheduler threads and set only at the end of Dispose, so
    /// values computed after disposal are discarded.
    /// </summary>
    private bool _isDisposed;

#pragma warning disable MA0051
    public CenterOfPressureTracePlaybackVM( GuiSettings guiSettings
                                          , IObservable<TimeLineState> stateObs
                                          , IAnalysisEntryPressureAndStancePlayback analysis
                                          , CopTraceTypeEnum traceType
                                          , int zIndex
                                          , ISchedulers schedulers) : base( guiSettings
                                                                          , stateObs
                                                                          , traceType
                                                                          , 0
                                                                          , null
                                                                          )
    {
        // The analysis entry is checked after the base constructor has run but before any of its
        // streams are used below.
        ArgumentNullException.ThrowIfNull(analysis);
#pragma warning restore MA0051

        ZIndex = zIndex;

        // CombineLatest emits only after bookmarks, CoP view and sport have each produced a value,
        // then recomputes on any change. The Empty sentinel from StartWith gives subscribers an
        // immediate value, and Replay(1).RefCount() shares one computation between the Data and
        // Bounds pipelines and replays the latest value to whichever subscribes second.
        IObservable<CenterOfPressureTraceVisualData> d = analysis.Bookmarks.CombineLatest( analysis.CoPView
                                                                                        , analysis.Sport
                                                                                        ,  (b, c, s) => (b, c, s)
                                                                                        )
                                                                .ObserveOn( schedulers.Default)
                                                                .Select( v => OnPlaybackDataChanged( v.b
                                                                                                        , v.c
                                                                                                        , v.s
                                                                                                        )
                                                                       )
                                                                .StartWith( CenterOfPressureTraceVisualData.Empty)
                                                                .Select( a =>
                                                                       {
                                                                           // Nulls from this check and from
                                                                           // OnPlaybackDataChanged are both removed by
                                                                           // WhereNotNull, so consumers keep their previous
                                                                           // value rather than receiving null.
                                                                           return analysis.IsDisposed || _isDisposed 
                                                                               ? null 
                                                                               : a;
                                                                       }
                                                                       )
                                                                .WhereNotNull()
                                                                .Catch( (Exception e) =>
                                                                       {
                                                                           Log.VM.Error( e
                                                                               , "Exception when getting CoP trace visual data" );

                                                                           // The argument to Observable.Empty only fixes the
                                                                           // element type; the sequence completes without
                                                                           // emitting, so after an error no further trace
                                                                           // updates arrive.
                                                                           return Observable.Empty<CenterOfPressureTraceVisualData>( CenterOfPressureTraceVisualData.Empty);
                                                                       }
                                                                       )
                                                                .Replay(1)
                                                                .RefCount();

        // Data skips the Empty sentinel by reference, so the property stays at ToProperty's
        // default of null until the first real trace is computed.
        _dataProp = d.Select( a =>
                            {
                                return analysis.IsDisposed || _isDisposed 
                                    ? null 
                                    : a;
                            }
                            )
                     .Select( a => !ReferenceEquals( a, CenterOfPressureTraceVisualData.Empty) 
                                       ? a 
                                       : null
                            )
                     .WhereNotNull()
                     .Catch<CenterOfPressureTraceVisualData, Exception>( e =>
                                                                         {
                                                                             Log.VM.Error( e
                                                                                 , "Exception when getting trace visual data");

                                                                             // As above, this completes without a value, leaving
                                                                             // Data at its last trace.
                                                                             return Observable.Empty<CenterOfPressureTraceVisualData>(CenterOfPressureTraceVisualData.Empty);
                                                                         }
                                                                       )
                     .ToProperty( this
                                , vm => vm.Data
                                );

        // Unlike Data, this pipeline lets the Empty sentinel through, so its AreaRect is the first
        // candidate bounds. DistinctUntilChanged makes Bounds notify only when the rectangle
        // really changes, and the StartWith after Catch gives Bounds RectWithUnits.Empty before
        // the shared pipeline emits anything.
        IObservable<RectWithUnits> f = d.Select( a =>
                                              {
                                                  return analysis.IsDisposed || _isDisposed 
                                                      ? null 
                                                      : a;
                                              }
                                              )
                                       .WhereNotNull()
                                       .Select( v => v?.AreaRect ?? default
                                              )
                                       .DistinctUntilChanged()
                                       .Catch<RectWithUnits, Exception>( e =>
                                                                         {
                                                                             Log.Model.Error( e
                                                                                 , "Exception when getting bounds" );
                                       
                                                                             return Observable.Empty<RectWithUnits>(RectWithUnits.Empty);
                                       }
                                                                       )
                                       .StartWith( RectWithUnits.Empty);

        // After disposal this stage publishes default instead of dropping the value, so Bounds is
        // reset rather than held.
        _boundsProp = f.Select( a =>
                              {
                                  return analysis.IsDisposed || _isDisposed 
                                      ? default 
                                      : a;
                              }
                              )
                       .Catch<RectWithUnits, Exception>( e =>
                                                         {
                                                             Log.Model.Error( e
                                                                            , "Exception when setting Bounds property");

                                                             // An error here completes the stream, so Bounds
                                                             // keeps its last rectangle.
                                                             return Observable.Empty<RectWithUnits>();
                                                         }
                                                       )
                      .ToProperty( this
                                 , vm => vm.Bounds
                                 );

        // ThrownExceptions reports failures raised while the helper sets or notifies the property,
        // which the Catch operators above cannot see.
        _cd.Add( _boundsProp.ThrownExceptions.Subscribe( e =>
                                                         {
                                                             Log.Model.Error( e
                                                                            , "Thrown exception when getting bounds" );
                                                         })
               );
    }
    
    public override CenterOfPressureTraceVisualData Data => _dataProp.Value;
    
    /// <summary>
    /// Repeat calls return at once. Disposing both property helpers unsubscribes from the shared
    /// pipeline, and RefCount then disconnects it. The finally block makes sure the base is
    /// disposed and the flag is set even if disposing a helper throws.
    /// </summary>
    public override void Dispose()
    {
        if( _isDisposed )
        {
            return;
        }
        
        try
        {
            _boundsProp.Dispose();
            _dataProp.Dispose();
            _cd.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    public override RectWithUnits Bounds => _boundsProp.Value;

    /// <summary>
    /// Returns null when disposed or when no CoP view is present; the pipeline filters that null
    /// out, so the properties keep their previous values.
    /// </summary>
    private CenterOfPressureTraceVisualData? OnPlaybackDataChanged( BookmarkList bookmarks
                                                                  , Optional<ICenterOfPressureView> copViewOpt
                                                                  , SportEnum sport
                                                                  )
    {
        using ( DotNetProfiler.Span( nameof(CenterOfPressureTracePlaybackVM) + "." + nameof(OnPlaybackDataChanged)) )
        {
            if( _isDisposed )
                return null;

            // An Optional without a value yields null here and is treated the same as a missing
            // view.
            if( copViewOpt.ValueOrDefault() is not { } copView )
                return null;

            // A missing visible start falls back to zero and a missing visible end falls back to
            // the last sample's time. For example, with no bookmark range and samples ending at
            // 4.2 s the window is 0 to 4.2 s; with no samples it collapses to 0 to 0.
            TimeSpan start = bookmarks.VisibleDataStart ?? TimeSpan.Zero;
            TimeSpan end = bookmarks.VisibleDataEnd ?? copView.CopSamples.Select( x => x.Time)
                                                              .LastOrDefault( TimeSpan.Zero);

            // ToArray materializes the selected samples once, so the visual data holds a fixed
            // array however the returned sequence is produced.
            var trace = CreatePresentationCopPathSamples( copView.CopSamples
                                                        , TimeSpan.Zero
                                                        , start
                                                        , end
                                                        , TraceType
                                                        )
                       .ToArray();

            // The label depends on both the sport and this view model's trace type, so a change of
            // sport alone produces a new visual data object.
            string label = GetTraceLabelForSport(sport, TraceType);

            // The CoP view's AreaRect carried here is the rectangle that the Bounds pipeline
            // extracts and publishes.
            return new CenterOfPressureTraceVisualData( trace
                                                      , copView.AreaRect
                                                      , PreCacheMode.PreCache
                                                      , label
                                                      );
        }
    }
}
