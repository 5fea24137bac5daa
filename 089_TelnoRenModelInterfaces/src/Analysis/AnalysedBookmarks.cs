/*
 * Small immutable carriers: AnalysedBookmark pairs a bookmark definition with a time, and the two
 * entry types pair an analysis entry with either a cancellation token or the source that issues
 * one.
 */
using System;
using System.Threading;

namespace TelnoRen.Model.Interfaces.Analysis
{
	public class AnalysedBookmark
	{
		public AnalysedBookmark(BookmarkInfo info, TimeSpan time)
		{
			// Info must not be null, but Time is stored as given and may be negative.
			Info = info ?? throw new ArgumentNullException(nameof(info));
			Time = time;
		}

		public BookmarkInfo Info { get; }

		public TimeSpan Time { get; }
	}

	public class AnalysisEntryWithToken
	{
		private AnalysisEntryWithToken()
		{
		}
		public AnalysisEntryWithToken(IAnalysisEntry analysisEntry, CancellationToken token)
		{
			AnalysisEntry = analysisEntry;
			Token = token;
		}

		public IAnalysisEntry AnalysisEntry { get; }
		public CancellationToken Token { get; }
	}

	public class AnalysisEntryWithTokenSource
	{
		private AnalysisEntryWithTokenSource()
		{
		}
		public AnalysisEntryWithTokenSource(IAnalysisEntry analysisEntry, CancellationTokenSource token)
		{
			AnalysisEntry = analysisEntry;
			Token = token;
		}
		public IAnalysisEntry AnalysisEntry { get; }
		public CancellationTokenSource Token { get; }
	}
}
