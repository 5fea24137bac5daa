/*
 * Builds the plot view models for a take-analysis window from the active analysis stream.
 * Force-plate views, angular-momentum samples and center-of-pressure samples are each taken from
 * the current analysis and reduced with Downsample(REDUCED_SAMPLING_FREQUENCY). Force plates are
 * reduced only while the Downsample toggle is on. The three results are combined into one array of
 * OxyPlot models, which is throttled and written on the UI scheduler into a SourceList.
 * DynamicData turns each model into a PlotVM bound to Diagrams. Every subscription and the list
 * are held in one CompositeDisposable that Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using OxyPlot;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.NetFx.Profiling;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces.Windows;
using DynamicData;
using DynamicData.Kernel;
using DynamicData.Binding;
using MelraLin.Utils.Extensions;
using ForceSample = MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate.ForceSample;

namespace TelnoRen.ViewModel.Windows
{
    public class TakeAnalysisWindowVM : ViewModelDialogReactiveBase, ITakeAnalysisWindowVM
    {
        #region Fields

        /// <summary>
        /// Rate passed to every Downsample call in the constructor; angular momentum and CoP always
        /// use it, forces only while Downsample is true.
        /// </summary>
        private const double REDUCED_SAMPLING_FREQUENCY = 100;

        private bool _enablePositionAnnotation;

        private bool _downsample;
        
        #endregion

        #region Disposable

        /// <summary>
        /// Holds the SourceList and both subscriptions created in the constructor, so Dispose tears
        /// them down together.
        /// </summary>
        private readonly CompositeDisposable _cd = new();

        #endregion

        #region Constructors

        public TakeAnalysisWindowVM(AnalysisPlaybackModel analysisPlaybackModel, IPlaybackModel playbackModel)
        {
            OpenCommand = ReactiveCommand.Create(Open);

            var graphsSrc = new SourceList<PlotModel>().DisposeWith(_cd);

            var downsampleObs = this
                .WhenAnyValue(v => v.Downsample);

            var analysisObs = analysisPlaybackModel.ActiveAnalysisA;

            var forcePlateViewObs = analysisObs
                    .SelectOpt(analysis => analysis.DataView.ForceWithLayout);

            // Re-runs whenever the toggle or the force view changes. Each run builds new
            // ForcePlateView objects that copy the layout fields and take either downsampled data
            // or the original list, so the source views are left untouched.
            var forcePlateViewSelectedObs =
                    downsampleObs
                        .CombineLatest(forcePlateViewObs, (d, f) => (Downsample: d, Forces: f))
                        .Select(v =>
                        {
                            // Convert leaves an absent force view absent; only a present list is
                            // mapped.
                            return v.Forces.Convert(s =>
                            {
                                IList<IForcePlateView> list = new List<IForcePlateView>();
                                using (DotNetProfiler.Span("Downsample forces"))
                                    foreach (var forcePlateView in s)
                                    {
                                        IReadOnlyList<ForceSample> data;

                                        if (v.Downsample)
                                            data = forcePlateView.Data.Downsample(REDUCED_SAMPLING_FREQUENCY).ToList();
                                        else
                                            data = forcePlateView.Data;

                                        var newView = new ForcePlateView(data,
                                            forcePlateView.DeviceLayoutSetting,
                                            forcePlateView.DeviceId,
                                            forcePlateView.LayoutDeviceId,
                                            forcePlateView.LayoutName,
                                            forcePlateView.TotalAreaRect);

                                        list.Add(newView);
                                    }

                                return (IReadOnlyList<IForcePlateView>)list;
                            });
                        });

            // The optional value is unwrapped twice: the analysis may have no AngularMomentum, and
            // its inner stream emits optional values, each downsampled to an array.
            var angularMomentumB = analysisObs.SelectOpt(
                    analysis => analysis.AngularMomentum)
                .SelectOpt(a => a.AngularMomentum.Select(v =>
                    v.Convert(angmom =>
                    {
                        using (DotNetProfiler.Span("Downsample angmom"))
                            return angmom.Samples.Downsample(REDUCED_SAMPLING_FREQUENCY).ToArray();
                    })));

            // Samples with no Cop value are dropped before downsampling, so only time-stamped
            // positions reach the plot.
            var copB = analysisObs
                .SelectOpt(analysis => analysis.CenterOfPressure)
                .SelectOpt(cop =>
                    cop.CenterOfPressure.Select(v =>
                        v.Convert(c =>
                            c.CopSamples.Where(s => s.Cop.HasValue).Select(s => new TimeSample<Length2d>(s.Time, s.Cop!.Value)).ToList().Downsample(REDUCED_SAMPLING_FREQUENCY).ToArray())));
            
            // CombineLatest emits only once all three sources have produced a value. The plots
            // come in a fixed order: two per force plate, then ten angular-momentum plots, then
            // one CoP plot, with a blank PlotModel standing in when CoP is absent. For example,
            // two plates with both optional views present give 2*2+10+1 = 15 plots.
            // Replay(1).RefCount shares the latest array.
            var graphsObs = forcePlateViewSelectedObs
                .CombineLatest(angularMomentumB, copB, (f, a, c) =>
                    (f.ConvertOr(GetPlotModelsForForces, () => Array.Empty<PlotModel>()) ?? Array.Empty<PlotModel>())
                        .Concat(a.ConvertOr(GetPlotModelsForAngularMomentumView, () => Array.Empty<PlotModel>()))
                        .Concat(c.ConvertOr(GetPlotModelsForCoP, new PlotModel()))
                        .ToArray())
                .Replay(1).RefCount()
                
                // Wait for everything to be computed before making any changes.
                .Throttle(TimeSpan.FromMilliseconds(250))
                ;

            // The list is edited only on the UI scheduler because Diagrams is bound to the view.
            // Catch logs the error and completes the stream, after which the graph list no longer
            // updates.
            graphsObs
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .Catch((Exception ex) =>
                {
                    Log.VM.Error(ex, "Failed to update graph list.");
                    return Observable.Empty<PlotModel[]>();
                })
                .Subscribe(graphs =>
                {
                    // Edit applies Clear and AddAll as one change set, so the bound collection
                    // receives a single batch that replaces every plot.
                    graphsSrc.Edit(list =>
                    {
                        list.Clear();
                        list.AddAll(graphs);
                    });
                }).DisposeWith(_cd);

            var enablePositionObs = this.WhenAnyValue(v => v.EnablePositionAnnotation);

            // Each PlotModel becomes a PlotVM that shares the playback model, the analysis stream
            // and the annotation toggle. Bind keeps diagramOC in step with graphsSrc.
            graphsSrc
                .Connect()
                .Transform(v =>
                {
                    return new PlotVM(v, playbackModel, analysisObs, enablePositionObs) as IPlotVM;
                })
                .Bind(out var diagramOC)
                .Subscribe()
                .DisposeWith(_cd);

            Diagrams = diagramOC;
        }

        #endregion

        #region Data Bindings

        /// <summary>
        /// Changing this re-runs the force pipeline, which rebuilds the whole plot list.
        /// </summary>
        public bool Downsample
        {
            get => _downsample;
            set => this.RaiseAndSetIfChanged(ref _downsample, value);
        }

        
        /// <summary>
        /// Handed to every PlotVM as an observable, so changes reach existing plots without
        /// rebuilding them.
        /// </summary>
        public bool EnablePositionAnnotation
        {
            get => _enablePositionAnnotation;
            set => this.RaiseAndSetIfChanged(ref _enablePositionAnnotation, value);
        }
        
        /// <summary>
        /// Lazily yields two models per plate, forces then torque, in plate order.
        /// </summary>
        private static IEnumerable<PlotModel> GetPlotModelsForForces(IReadOnlyList<IForcePlateView> forcePlateViews)
        {
            foreach (var forcePlateView in forcePlateViews)
            {
                yield return PlotModelFactory.Forces(forcePlateView);
                yield return PlotModelFactory.Torque(forcePlateView);
            }
        }

        private static PlotModel GetPlotModelsForCoP(TimeSample<Length2d>[] copView)
        {
            return PlotModelFactory.CenterOfPressure(copView);
        }

        /// <summary>
        /// Returns ten models built from the same samples, in this fixed order.
        /// </summary>
        private static PlotModel[] GetPlotModelsForAngularMomentumView(AngularMomentumViewSample[] samples)
        {
            var models = new[]
            {
                PlotModelFactory.CenterOfPressure(samples),
                PlotModelFactory.CenterOfMass(samples),
                PlotModelFactory.CenterOfPressureAndCenterOfMassDelta(samples),
                PlotModelFactory.Velocity(samples),
                PlotModelFactory.Acceleration(samples),
                PlotModelFactory.BodyTorque(samples),
                PlotModelFactory.AngularMomentum(samples),
                PlotModelFactory.AngularVelocity(samples),
                PlotModelFactory.Angle(samples),
                PlotModelFactory.AngularAcceleration(samples)
            };
            return models;
        }

        public ReadOnlyObservableCollection<IPlotVM> Diagrams { get; }


        #endregion

        #region Disposable Methods

        /// <summary>
        /// After this, emissions from the analysis stream no longer reach Diagrams.
        /// </summary>
        public void Dispose()
        {
            _cd.Dispose();
        }

        #endregion

        #region Command Methods

        public ICommand OpenCommand { get; }

        /// <summary>
        /// Shows a message only when a main window exists; otherwise it does nothing.
        /// </summary>
        private void Open()
        {
            var mainWindow = Application.Current.MainWindow;
            if(mainWindow != null)
            {
                MessageBox.Show(mainWindow, "Not implemented.");
            }
        }

        #endregion
    }
}
