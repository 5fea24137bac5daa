/*
 * Keeps an OxyPlot model's annotations in step with playback and analysis streams: a red vertical
 * line follows the playback position while enabled, and black vertical lines mark the current
 * analysis's bookmarks. Every subscription goes into _subs, and bookmark lines pass through a
 * SourceList whose change stream attaches and detaches them from the plot. Dispose tears down
 * both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Kernel;
using MelraLin.TimeLine;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using ReactiveUI;
using TelnoRen.Model;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Entities;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Entities;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.ViewModel.Interfaces.Windows;

namespace TelnoRen.ViewModel.Windows
{
    public class PlotVM : ReactiveObject, IPlotVM
    {
        private bool _isDisposed;
        private readonly CompositeDisposable _subs = new CompositeDisposable();
        private readonly SourceList<LineAnnotation> _bookmarkAnnotations = new SourceList<LineAnnotation>();

        public PlotModel Model { get; }

        public PlotVM(PlotModel model, IPlaybackModel playbackModel, IObservable<Optional<ITakeAnalysis>> analysisObs, IObservable<bool> enablePosition)
        {
            Model = model;
            var positionAnnotation = new LineAnnotation { Color = OxyColors.Red, Type = LineAnnotationType.Vertical };
            // DistinctUntilChanged skips repeated flags, so the line is added or removed only when
            // the flag flips.
            _subs.Add(enablePosition.DistinctUntilChanged().Subscribe(v => {
                if (v) this.Model.Annotations.AddIfNotExists(positionAnnotation);
                else this.Model.Annotations.RemoveIfExists(positionAnnotation);
            }));
            _subs.Add(playbackModel.StateTakeA
                .Select(v => v.Pos)
                .FreezeBy(enablePosition)
                .Subscribe(v => { 
                    // Positions become seconds on the X axis, e.g. 1 min 30.5 s gives X = 90.5.
                    positionAnnotation.X = v.TotalSeconds;
                    Model.InvalidatePlot(false); 
                }));
                

            // Empty analyses are dropped, so the last bookmark set stays. Switch keeps only the
            // newest analysis's bookmark stream.
            _subs.Add(analysisObs
                .WhereHasValue()
                .Select(v => v.Bookmarks.Bookmarks)
                .Switch()
                .Subscribe(v => _bookmarkAnnotations.Edit(l => { 
                    // Clear and AddRange in one Edit produce a single change set, so old lines
                    // leave the plot as new ones are added.
                    l.Clear(); 
                    l.AddRange(v.Select(b => new LineAnnotation { Text = b.Name, Color = OxyColors.Black, X = b.Time.TotalSeconds, Type = LineAnnotationType.Vertical}));
                }))
            );
            _subs.Add(_bookmarkAnnotations.Connect()
                    .OnItemRemoved(v => Model.Annotations.RemoveIfExists(v))
                    .OnItemAdded(v => Model.Annotations.AddIfNotExists(v))
                    .Throttle(100.ms())
                    .Subscribe(v =>  Model.InvalidatePlot(false)));
        }      

        public void Dispose() {
            if (_isDisposed) return;
            try {
                _bookmarkAnnotations.Dispose();
                _subs.Dispose();
            } finally {
                // Setting the flag in finally marks the object disposed even if a Dispose call
                // throws, so later calls return early.
                _isDisposed = true;
            }
        }
    }
}
