/*
 * Exposes analysed bookmarks through a non-blocking observable whose Optional may hold no
 * collection.
 */
using System.Collections.Generic;
using DynamicData.Kernel;
using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks;

public interface ISportBookmarkAnalysisFactory
{
	public INonBlockingObservable<Optional<IReadOnlyCollection<AnalysedBookmark>>> AnalysedBookmarks { get; }
}
