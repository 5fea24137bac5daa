using System;
using System.Collections.Generic;
using DynamicData.Kernel;
using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces.Analysis
{
    public enum SwingPhases
    {
        Address,
        TakeAway,
        DownSwing,
        FollowThrough,
        Relax,
        /// <summary>
        /// Kept only so existing numeric values of later members stay stable; new code should not
        /// pick these.
        /// </summary>
        [Obsolete("DO NOT USE")]
        EntireSwing,
        [Obsolete("DO NOT USE")]
        EntireBackSwing,
        [Obsolete("DO NOT USE")]
        EntireFrontSwing
    }

    /// <summary>
    /// Analyzes the motion captured data, and identifies bookmarks that assist in playback and analysis
    /// </summary>
    public interface IBookmarksAnalysis
    {
        /// <summary>
        /// An empty Optional signals that no analysis result exists, distinct from an empty
        /// collection of bookmarks.
        /// </summary>
        Optional<IReadOnlyCollection<AnalysedBookmark>> RunAnalysis();
    }

    public interface ISportBookmarkAnalysisFactory
    {
        /// <summary>
        /// Non-blocking observable of the latest result per sport; same Optional convention as
        /// RunAnalysis.
        /// </summary>
        INonBlockingObservable<Optional<IReadOnlyCollection<AnalysedBookmark>>> AnalysedBookmarks { get; }
    }
}
