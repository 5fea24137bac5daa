/*
 * Base for force graph analysis entries that keeps a live list of graph entries. The list holds an
 * optional combined-plate entry, marked as the default selection, followed by one entry per plate
 * view. All entries are built with the same delegates and input streams. Subclasses can append
 * entries through AddGraph, and HasData follows the list count.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Analysis.Helpers;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis
{
    public abstract class AnalysisEntryGraphForceBase : AnalysisEntryGraphBase
    {
        /// <summary>
        /// Always returns false.
        /// </summary>
        protected static bool ShowTorbetroCombinedForce() => false;

        protected AnalysisEntryGraphForceBase(
            IReadOnlyCollection<IForcePlateView> forcePlateViews,
            ICombinedForcePlateView combinedForcePlateView,
            TryCreateValue tryCreateValue,
            TryGetGraphParams tryGetGraphParams,
            bool supportsTwoPlots,
            IObservable<SportEnum> sportObs,
            IPersonWeightAnalysis personWeightObs,
            IBookmarksModel bookmarksModel,
            ISchedulers schedulers)
        {
            _graphs = new SourceList<IAnalysisEntryGraphEntry>();

            // The per-plate entries are added through the edit list l, so they arrive as one
            // batch.
            _graphs.Edit(l =>
            {
                if(combinedForcePlateView != null)
                    _graphs.Add(new AnalysisEntryGraphEntryForce(combinedForcePlateView.LayoutName, combinedForcePlateView, tryCreateValue, tryGetGraphParams, supportsTwoPlots, sportObs, personWeightObs, bookmarksModel, schedulers, isDefaultSelection: true));

                foreach (IForcePlateView forcePlateView in forcePlateViews)
                {
                    // The entry constructor throws on a null name, so a missing layout name
                    // becomes an empty string.
                    string name = GraphEntryTitleHelper.GetForceplateLayoutName(forcePlateView) ?? "";
                    l.Add(new AnalysisEntryGraphEntryForce(name, forcePlateView, tryCreateValue, tryGetGraphParams, supportsTwoPlots, sportObs, personWeightObs,  bookmarksModel, schedulers));
                }
            });

            // True whenever the list holds at least one entry. For example, it is false with no
            // combined view and zero plate views.
            HasData = _graphs.CountChanged.Select(v => v > 0);
        }

        protected void AddGraph(IAnalysisEntryGraphEntry graph) => _graphs.Add(graph);

        public override void Dispose()
        {
            if (_isDisposed)
                return;

            // base.Dispose sits in finally so the base is disposed even if disposing the list
            // throws. _isDisposed is set only after both steps, so a later call returns early.
            try
            {
                _graphs.Dispose();
            }
            finally
            {
                base.Dispose();

                _isDisposed = true;
            }
        }

        public override IObservableList<IAnalysisEntryGraphEntry> Graphs => _graphs;
        public override IObservable<bool> HasData { get; }

        private bool _isDisposed;
        private readonly SourceList<IAnalysisEntryGraphEntry> _graphs;
    }
}
