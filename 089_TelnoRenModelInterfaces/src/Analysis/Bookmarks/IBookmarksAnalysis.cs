/*
 * Publishes analysed bookmarks as a stream whose Optional may carry no collection.
 */
using System;
using System.Collections.Generic;
using DynamicData.Kernel;

namespace TelnoRen.Model.Interfaces.Analysis.Bookmarks;

public interface IBookmarksAnalysis
{
	IObservable<Optional<IReadOnlyCollection<AnalysedBookmark>>> AnalyzedBookmarks { get; }
}
