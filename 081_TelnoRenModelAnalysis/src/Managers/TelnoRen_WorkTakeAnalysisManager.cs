/*
 * Keeps one SwingAnalysis for each viewport for takes in the WorkModel and reports changes for
 * each viewport. On TakeOpened it asks AnalysisModel.GetAnalysis for a new analysis, stores it in
 * that viewport's array slot, and forwards that analysis's AnalysisChanged as TakeAnalysisChanged.
 * On TakeClosed it empties the slot. The array and the handler dictionary are both keyed by
 * viewport, so the previous handler can be detached when a new take opens.
 */
using System;
using System.Collections.Generic;
using TelnoRen.DALRETIX.Analysis;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Model.Analysis.Managers
{
    /// <summary>
    /// The analysis argument is whatever the viewport's slot holds when the event fires, which can
    /// be null.
    /// </summary>
    public delegate void TakeAnalysisDelegate(ViewPort viewPort, SwingAnalysis analysis);

    /// <summary>
    /// This class is used to keep track of analysis results for work takes on each viewport.
    /// </summary>
    public class WorkTakeAnalysisManager : IDisposable
    {
        #region Members

        private readonly AnalysisModel _analysisModel;
        private readonly WorkModel _workModel;

        /// <summary>
        /// The anonymous handlers are kept for each viewport because the same delegate instance is
        /// needed to unsubscribe it later.
        /// </summary>
        private readonly Dictionary<ViewPort, Action> _analysisChangedHandlers;
        private readonly SwingAnalysis[] _takeAnalysises;

        #endregion

        #region Constructor
        public WorkTakeAnalysisManager(AnalysisModel analysisModel, WorkModel workModel)
        {
            #region Check parameters
            if (analysisModel == null)
            {
                throw new ArgumentNullException("analysisModel");
            }
            if (workModel == null)
            {
                throw new ArgumentNullException("workModel");
            }
            #endregion

            _analysisModel = analysisModel;
            _workModel = workModel;

            // There is one slot for each ViewPort name, indexed by (int)viewPort, so this relies
            // on ViewPort values running from 0 to count minus 1; any other value throws
            // IndexOutOfRangeException.
            var viewportCount = Enum.GetNames(typeof(ViewPort)).Length;

            _takeAnalysises = new SwingAnalysis[viewportCount];

            _analysisChangedHandlers = new Dictionary<ViewPort, Action>();

            _workModel.TakeOpened += HandleTakeOpened;
            _workModel.TakeClosed += HandleTakeClosed;
        }

        void HandleTakeClosed(ViewPort viewport, ITake take)
        {
            // Only the slot is cleared and no event is raised, so until the next open the indexer
            // returns null and GetVideoSyncOffset returns zero for this viewport.
            _takeAnalysises[(int) viewport] = null;
        }

        #endregion

        #region Public Methods

        public SwingAnalysis this[ViewPort viewPort]
        {
            get
            {
                return _takeAnalysises[(int)viewPort];
            }
        }

        /// <summary>
        /// This method gets access to the raw analysis data.
        /// Only for testing purposes!
        /// </summary>
        /// <param name="viewPort"></param>
        /// <returns></returns>
        public SwingAnalysis GetNonSyncedAnalysis(ViewPort viewPort)
        {
            return _takeAnalysises[(int)viewPort];
        }

        /// <summary>
        /// This method gets the difference between the sync time and the impact time
        /// </summary>
        public TimeSpan GetVideoSyncOffset(ViewPort viewPort)
        {
            SwingAnalysis analysis = this[viewPort];
            if (analysis == null)
                return TimeSpan.Zero;

            // The offset is the impact time minus the pre-impact capture length from the global
            // settings; for example, an impact at 3.0 s with 2.0 s kept before impact gives 1.0 s.
            return (analysis.KeyPoints.Impact - SettingsModel.Instance.Capture.TakeDurationBeforeImpact);
        }

        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
            _workModel.TakeOpened -= HandleTakeOpened;
            _workModel.TakeClosed -= HandleTakeClosed;
        }

        #endregion

        #region Events

        public event TakeAnalysisDelegate TakeAnalysisChanged;

        #endregion

        #region EventHandlers

        private void HandleTakeOpened(ViewPort viewPort, ITake take)
        {
            using (ProfilingHelper.Create())
            {
                // Detaching the previous analysis's handler first means that a viewport reopened
                // with a new take forwards only the new analysis's changes.
                if (_takeAnalysises[(int)viewPort] != null
                    && _analysisChangedHandlers.ContainsKey(viewPort))
                {
                    _takeAnalysises[(int)viewPort].AnalysisChanged -= _analysisChangedHandlers[viewPort];
                }

                var takeAnalysis = _analysisModel.GetAnalysis(take);
                _takeAnalysises[(int) viewPort] = takeAnalysis;

                Action action = delegate
                {
                    FireTakeAnalysisChanged(viewPort);
                };
                _analysisChangedHandlers[viewPort] = action;

                if (takeAnalysis != null)
                {
                    takeAnalysis.AnalysisChanged += action;
                }

                // The event fires even when GetAnalysis returned null, so listeners learn that the
                // viewport's analysis was replaced or removed.
                FireTakeAnalysisChanged(viewPort);
            }
        }

        private void FireTakeAnalysisChanged(ViewPort viewPort)
        {
            using (ProfilingHelper.Create())
            {
                if (TakeAnalysisChanged != null)
                {
                    // Passes the viewport's current slot rather than the analysis that raised the
                    // change.
                    TakeAnalysisChanged(viewPort, _takeAnalysises[(int)viewPort]);
                }
            }
        }

        #endregion
    }
}
