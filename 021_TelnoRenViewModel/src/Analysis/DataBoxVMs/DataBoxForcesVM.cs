/*
 * Turns a force-plate analysis's force data stream into six plot series against time: three force
 * components in kilograms-force and three moments in newton-metres. Each new data value clears and
 * refills all six lists in place under a lock, then increments InvalidateFlag so a bound view
 * knows to redraw. An empty value only clears the lists. The analysis title and the timeline
 * position are exposed as reactive properties, and Dispose releases these subscriptions before the
 * base class, once.
 */
namespace TelnoRen.ViewModel.Analysis.DataBoxVMs
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using DynamicData.Kernel;
    using MelraLin.Collect.Core.ForcePlate;
    using MelraLin.Utils.Extensions;
    using OxyPlot;
    using OxyPlot.Axes;
    using ReactiveUI;
    using TelnoRen.Installation.Info;
    using TelnoRen.Model.Interfaces.Analysis;
    using TelnoRen.Model.ProgramSettings.Gui;
    using TelnoRen.ViewModel.Interfaces;
    using TelnoRen.ViewModel.Interfaces.DataBoxes;
    using static TelnoRen.Services.Logging.Log;

    internal class DataBoxForcesVM : BaseDataBoxVM, IDataBoxForcesVM
    {
        #region Fields

        /// <summary>
        /// Constant so the box type can be read without an instance; Type returns it.
        /// </summary>
        public const DataBoxType TypeStatic = DataBoxType.Forces;

        /// <summary>
        /// Guards the six series lists while they are cleared and refilled.
        /// </summary>
        private readonly object _syncRoot = new object();

        private readonly CompositeDisposable _cds = new CompositeDisposable();

        private readonly ObservableAsPropertyHelper<string> _nameProp;

        /// <summary>
        /// Only changes to this counter matter to the view; its value carries no meaning.
        /// </summary>
        private int _invalidateFlag;

        private bool _isDisposed;

        private readonly ObservableAsPropertyHelper<double> _timeMarkerValueProp;

        #endregion

        #region Constructors and Destructors

        public DataBoxForcesVM(
            string namePrefix,
            IAnalysisEntryForces analysis,
            DataBoxPresentationMode mode,
            IObservable<MelraLin.TimeLine.TimeLineState> stateObs,
            IObservable<TimeSpan> durationObs,
            IObservable<DataBoxLayout> layoutObs)
            : base(namePrefix, mode, analysis, layoutObs)
        {
            this._nameProp = analysis.Title.ToProperty(this, v => v.Name, scheduler: null);

            // The subscription lives in _cds until Dispose, so data changes keep refilling the
            // series until then.
            this._cds.Add(analysis.ForceData.Subscribe(this.OnDataChanged));

            this._timeMarkerValueProp = stateObs
                .Select(v => v.Pos)
                .Select(TimeSpanAxis.ToDouble)
                .ToProperty(this, vm => vm.TimeMarkerValue, 0.0);
        }

        #endregion

        #region Public Properties

        public override string Name => this._nameProp.Value;

        public override DataBoxType Type => TypeStatic;

        public override bool HasHelp => false;

        /// <summary>
        /// Each series is one list instance filled in place, so consumers keep the same reference
        /// across data changes.
        /// </summary>
        public IList<DataPoint> ForceX { get; } = new List<DataPoint>();

        public IList<DataPoint> ForceY { get; } = new List<DataPoint>();

        public IList<DataPoint> ForceZ { get; } = new List<DataPoint>();

        public IList<DataPoint> MomentX { get; } = new List<DataPoint>();

        public IList<DataPoint> MomentY { get; } = new List<DataPoint>();

        public IList<DataPoint> MomentZ { get; } = new List<DataPoint>();

        public void ExportPdf(IPlotModel model)
        {
            // The name is stamped to the second and saved in the Personal folder. File.Create
            // replaces any file with the same name.
            var pdfFileName = $"{DateTime.Now:yyyy-MM-dd HHmmss} {ProductInformation.ProductName} forces.pdf";
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), pdfFileName);
            using (var stream = File.Create(path))
            {
                PdfExporter.Export(model, stream, 1920, 1080);
            }

            // The stream is closed before the PDF is opened in the default application. If opening
            // fails, the error is only logged and the file stays on disk.
            try
            {
                Process.Start(path);
            }
            catch (Exception e)
            {
                VM.Warn(e, "DataBoxForcesVM.DataBoxForcesVM(): Failed to open PDF.");
            }
        }

        public double TimeMarkerValue => this._timeMarkerValueProp.Value;

        public int InvalidateFlag
        {
            get => this._invalidateFlag;
            private set => this.RaiseAndSetIfChanged(ref this._invalidateFlag, value);
        }

        #endregion

        #region Methods

        private void OnDataChanged(DynamicData.Kernel.Optional<ForceSampleV2List> forceDataOpt)
        {
            // ValueOrDefault gives null when the Optional holds no value.
            var forceData = forceDataOpt.ValueOrDefault();
            if (forceData == null)
            {
                // The view still gets an invalidate, so it drops the old points.
                this.Clear();
                this.InvalidateFlag++;
                return;
            }

            // Clear takes the same lock again. Monitor locks are re-entrant, so this does not
            // deadlock.
            lock (this._syncRoot)
            {
                this.Clear();
                this.ForceX.AddRange(forceData.Select(x => new DataPoint(TimeSpanAxis.ToDouble(x.Time), x.Fx.KilogramsForce)));
                this.ForceY.AddRange(forceData.Select(x => new DataPoint(TimeSpanAxis.ToDouble(x.Time), x.Fy.KilogramsForce)));
                this.ForceZ.AddRange(forceData.Select(x => new DataPoint(TimeSpanAxis.ToDouble(x.Time), x.Fz.KilogramsForce)));
                this.MomentX.AddRange(forceData.Select(x => new DataPoint(TimeSpanAxis.ToDouble(x.Time), x.Mx.NewtonMeters)));
                this.MomentY.AddRange(forceData.Select(x => new DataPoint(TimeSpanAxis.ToDouble(x.Time), x.My.NewtonMeters)));
                this.MomentZ.AddRange(forceData.Select(x => new DataPoint(TimeSpanAxis.ToDouble(x.Time), x.Mz.NewtonMeters)));
                // Incremented only after all six lists are full, so a redraw never sees a
                // half-filled set.
                this.InvalidateFlag++;
            }
        }

        private void Clear()
        {
            lock (this._syncRoot)
            {
                foreach (var x in new[]
                {
                    this.ForceX,
                    this.ForceY,
                    this.ForceZ,
                    this.MomentX,
                    this.MomentY,
                    this.MomentZ
                })
                {
                    x.Clear();
                }
            }
        }

        #endregion

        #region Public Methods and Operators

        public override void Dispose()
        {
            // Repeated calls do nothing.
            if (this._isDisposed)
            {
                return;
            }

            try
            {
                this._nameProp.Dispose();
                this._timeMarkerValueProp.Dispose();
                this._cds.Dispose();
            }
            finally
            {
                // Running in finally means the base is disposed and the flag is set even if
                // disposing a helper throws.
                base.Dispose();
                this._isDisposed = true;
            }
        }

        #endregion
    }
}
