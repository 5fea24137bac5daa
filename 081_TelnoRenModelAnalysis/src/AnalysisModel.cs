/*
 * Builds and owns the live analysis views and managers that sit between the hardware data and the
 * user interface, and turns takes into SwingAnalysis results. The constructor stores the injected
 * settings and models, creates the live and work analysis objects, and then registers the two live
 * views as data listeners on the force plate and pressure pad managers. WorkTakeAnalysisManager
 * receives this instance and calls back into GetAnalysis whenever the WorkModel opens a take.
 * Dispose removes those listener registrations before it disposes the managers and views it
 * created.
 */
using System;
using System.ComponentModel;
using System.Windows;
using TelnoRen.Common.Exceptions;
using TelnoRen.DALRETIX.Analysis;
using TelnoRen.Model.Analysis.Managers;
using TelnoRen.Model.DataComputation.DataViews;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Model.State;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Analysis
{
    /// <summary>
    /// this class is used to share analysis results between the viewmodel and the view
    /// </summary>
    public class AnalysisModel : IDisposable
    {

        #region Data Members
        private readonly HardwareDataModel _hardwareDataModel;
        private readonly WorkModel _workModel;
        private readonly PersistenceModel _persistenceModel;
        private readonly AnalysisSettings _analysisSettings;
        private readonly DebugSettings _debugSettings;
        private readonly HardwareSettings _hardwareSettings;
        #endregion

        #region Constructor
        public AnalysisModel(AnalysisSettings analysisSettings, HardwareSettings hardwareSettings,
                             HardwareDataModel hardwareDataModel, WorkModel workModel,
                             PersistenceModel persistenceModel, DebugSettings debugSettings)
        {
            #region Check parameters
            // The parameter checks run before the try block, so a null argument surfaces as
            // ArgumentNullException rather than being wrapped in TelnoRenException.
            if (analysisSettings == null)
            {
                throw new ArgumentNullException("analysisSettings");
            }
            if (hardwareSettings == null)
            {
                throw new ArgumentNullException("hardwareSettings");
            }
            if (hardwareDataModel == null)
            {
                throw new ArgumentNullException("hardwareDataModel");
            }
            if (workModel == null)
            {
                throw new ArgumentNullException("workModel");
            }
            #endregion

            // The fields are assigned before WorkAnalysis is created because that manager
            // subscribes to WorkModel events, and its take handler calls GetAnalysis, which reads
            // _analysisSettings, _debugSettings and _hardwareSettings.
            _analysisSettings = analysisSettings;
            _hardwareDataModel = hardwareDataModel;
            _workModel = workModel;
            _persistenceModel = persistenceModel;
            _debugSettings = debugSettings;
            _hardwareSettings = hardwareSettings;

            try
            {
                // In a WPF designer the views get freshly constructed default settings instead of
                // the injected ones; otherwise both branches build the same four objects.
                if (InDesignMode)
                {
                    LiveAnalysis = new LiveTakeAnalysisManager();
                    LiveMotionPlateDataView = new LiveMotionPlateDataView(new AnalysisSettings());
                    LivePressurePadView = new LivePressurePadView(new HardwareSettings(), new AnalysisSettings());
                    WorkAnalysis = new WorkTakeAnalysisManager(this, workModel);
                }
                else
                {
                    LiveAnalysis = new LiveTakeAnalysisManager();
                    LiveMotionPlateDataView = new LiveMotionPlateDataView(analysisSettings);
                    LivePressurePadView = new LivePressurePadView(hardwareSettings, analysisSettings);
                    WorkAnalysis = new WorkTakeAnalysisManager(this, workModel);
                }

                // Listeners are registered only after every view exists; if a constructor throws,
                // none are added and the failure is rethrown wrapped as a TelnoRenException.
                _hardwareDataModel.Managers.ForcePlate.AddDataListener(LiveMotionPlateDataView);
                // The motion-plate view listens to both the force plate and the pressure pad,
                // while the pressure-pad view listens only to the pressure pad.
                _hardwareDataModel.Managers.PressurePad.AddDataListener(LiveMotionPlateDataView);
                _hardwareDataModel.Managers.PressurePad.AddDataListener(LivePressurePadView);
            }
            catch (Exception ex)
            {
                throw new TelnoRenException(ex, "Could not initialize AnalysisModel");
            }

        }

        #endregion


        #region Methods

        /// <summary>
        /// Listeners are removed first so that the hardware managers stop pushing data into the
        /// views before those views are disposed.
        /// </summary>
        public void Dispose()
        {
            _hardwareDataModel.Managers.ForcePlate.RemoveDataListener(LiveMotionPlateDataView);
            _hardwareDataModel.Managers.PressurePad.RemoveDataListener(LiveMotionPlateDataView);
            _hardwareDataModel.Managers.PressurePad.RemoveDataListener(LivePressurePadView);


            // Each object is set to null after disposal, so a repeated Dispose skips it.
            if (LiveAnalysis != null)
            {
                DisposeUtils.Dispose(LiveAnalysis);
                LiveAnalysis = null;
            }


            if (WorkAnalysis != null)
            {
                DisposeUtils.Dispose(WorkAnalysis);
                WorkAnalysis = null;
            }


            if (LiveMotionPlateDataView != null)
            {
                DisposeUtils.Dispose(LiveMotionPlateDataView);
                LiveMotionPlateDataView = null;
            }
        }

        #endregion


        #region Public Properties
        /// <summary>
        /// The LiveMotionPlateDataView in the AnalysisModel
        /// </summary>
        public LiveMotionPlateDataView LiveMotionPlateDataView { get; private set; }

        /// <summary>
        /// The LiveTakeAnalysisManager in the AnalysisModel
        /// </summary>
        public LiveTakeAnalysisManager LiveAnalysis { get; private set; }

        /// <summary>
        /// The WorkTakeAnalysisManager in the AnalysisModel
        /// </summary>
        public WorkTakeAnalysisManager WorkAnalysis { get; private set; }

        public LivePressurePadView LivePressurePadView { get; private set; }

        #endregion


        #region Public Methods

        public void ClearCache()
        {
        }
        #endregion


        #region Private Helpers

        /// <summary>
        /// Reads the default value registered for DesignerProperties.IsInDesignModeProperty on
        /// DependencyObject; a WPF designer overrides that metadata to true, while a running
        /// application keeps it false.
        /// </summary>
        private static bool InDesignMode
        {
            get
            {
                return ((bool)DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(DependencyObject)).Metadata.DefaultValue);
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Builds a fresh SwingAnalysis from the take with the analysis, debug and pressure-pad
        /// settings, and only the creation is timed inside the profiling scope; a null result is
        /// returned as is.
        /// </summary>
        public SwingAnalysis GetAnalysis(ITake take)
        {
            SwingAnalysis analysis;
            using (ProfilingHelper.Create("AnalysisModel.GetAnalysis()"))
            {
                analysis = SwingAnalysis.Create(take, _analysisSettings, _debugSettings, _hardwareSettings.PressurePad);
            }

            // A non-null analysis leaves here with a SwingFacts object, an empty one if creation
            // produced none, so callers can read its facts without a null check.
            if (analysis != null && analysis.SwingFacts == null)
            {
                analysis.SwingFacts = new SwingFacts();
            }

            return analysis;
        }
        #endregion

    }
}
