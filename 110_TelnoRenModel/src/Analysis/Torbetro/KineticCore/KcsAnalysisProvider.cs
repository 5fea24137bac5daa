/*
 * Abstract base for analysis providers. It stores the results provider, analysis parameters and
 * model factory it is given at construction as protected read-only fields. Subclasses implement
 * AnalyzePlayback, which turns force plate views, layout, sensor plate version, synchronized view
 * and settings into AnalysisResults.
 */
using System.Collections.Generic;
using MelraLin.Collect.Core.SensorPlate.Versions;
using KineticCore.Models;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.Data;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Data;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Analysis.Torbetro.KineticCore
{
    public abstract class KcsAnalysisProvider : IKcsAnalysisProvider
    {
        protected const int MinNumForceSamples = 101;
        
        protected readonly IKcsResultsProvider ResultsProvider;
        protected readonly IAnalysisParameters AnalysisParameters;
        protected readonly IAnalysisModelFactory AnalysisModelFactory;

        public abstract AnalysisResults AnalyzePlayback(
            IEnumerable<IForcePlateView> forcePlateViews,
            DeviceLayoutSetting deviceLayoutSetting,
            ISensorPlateVersion sensorPlateVersion,
            ISynchronizedForcePlatesView synchronizedForcePlatesView,
            ISettingsModel settingsModel);
        
        /// <summary>
        /// Only subclasses can call this constructor. The three dependencies are stored as given,
        /// with no null checks, and stay fixed for the provider's lifetime.
        /// </summary>
        protected KcsAnalysisProvider(
            IKcsResultsProvider resultsProvider,
            IAnalysisParameters analysisParameters,
            IAnalysisModelFactory analysisModelFactory)
        {
            ResultsProvider = resultsProvider;
            AnalysisParameters = analysisParameters;
            AnalysisModelFactory = analysisModelFactory;
        }
    }
}
