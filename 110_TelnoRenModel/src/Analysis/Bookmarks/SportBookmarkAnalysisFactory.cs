/*
 * Turns the activity stream of the take data view into one shared stream of analysed bookmarks.
 * Each activity value goes to CreateAnalysisForActivity, which builds a ski-jump bookmark analysis
 * from the single element of ForceWithLayout, but only for Jump. SelectOpt then maps the optional
 * analysis to its AnalyzedBookmarks. All subscribers share one upstream subscription and begin
 * with None.
 */
using System.Reactive;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;

namespace TelnoRen.Model.Analysis.Bookmarks
{
    public sealed class SportBookmarkAnalysisFactory : ISportBookmarkAnalysisFactory
    {
        private readonly ITakeDataView _dataView;
        private readonly IPersonWeightAnalysis _personWeightAnalysis;
        private readonly ISchedulers _schedulers;

        public SportBookmarkAnalysisFactory(ITakeDataView dataView, IPersonWeightAnalysis personWeightAnalysis, ISchedulers schedulers)
        {
            _dataView = dataView ?? throw new ArgumentNullException(nameof(dataView));
            _personWeightAnalysis = personWeightAnalysis ?? throw new ArgumentNullException(nameof(personWeightAnalysis));
            _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));

            // Order matters here. An exception that reaches Catch is logged and ends the stream
            // without an error, so no further bookmarks arrive after it. Replay(1).RefCount()
            // shares one upstream subscription among the current subscribers and hands late
            // subscribers the latest value. StartWith sits after the replay, so every subscriber
            // first sees None and then the replayed or live value.
            AnalysedBookmarks = _dataView.Activity
                .Select(CreateAnalysisForActivity)
                .SelectOpt(v => v.AnalyzedBookmarks)
                .Catch<Optional<IReadOnlyCollection<AnalysedBookmark>>, Exception>(e =>
                {
                    Log.Model.Warn(e, "Exception when creating bookmarks");
                    return Observable.Empty<Optional<IReadOnlyCollection<AnalysedBookmark>>>();
                })
                .Replay(1)
                .RefCount()
                .StartWith(Optional<IReadOnlyCollection<AnalysedBookmark>>.None)
                .CastToNonBlocking();
        }

        public INonBlockingObservable<Optional<IReadOnlyCollection<AnalysedBookmark>>> AnalysedBookmarks { get; }

        /// <summary>
        /// Yields None for every activity other than Jump, so a bookmark analysis exists only for
        /// jumps.
        /// </summary>
        private Optional<IBookmarksAnalysis> CreateAnalysisForActivity(MelraLin.DomainModel.Core.ActivityEnum activityEnum)
        {
            if (activityEnum == MelraLin.DomainModel.Core.ActivityEnum.Jump)
            {
                // Single() throws unless ForceWithLayout holds exactly one element; that is logged
                // here and gives None, so later activity changes still yield bookmarks.
                try
                {
                    return new BookmarksAnalysisSkiJump(_dataView.ForceWithLayout.Single(), _personWeightAnalysis, _schedulers);
                }
                catch (Exception e)
                {
                    Log.Model.Warn(e, "Exception when creating bookmarks");
                    return Optional.None<IBookmarksAnalysis>();
                }
            }

            return Optional.None<IBookmarksAnalysis>();
        }
    }
}
