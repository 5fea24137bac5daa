/*
 * One named graph whose parameters and values arrive as optional arrays, alongside bookmarks and a
 * busy flag.
 */
using System;
using DynamicData.Kernel;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IAnalysisEntryGraphEntry
{
	public string Name { get; }

	public IObservable<Optional<GraphParams[]>> GraphParams { get; }
	public IObservable<Optional<GraphValues[]>> GraphValues { get; }

	public IObservable<BookmarkList> Bookmarks { get; }

	/// <summary>
	/// Fixed flags tell whether two plots are supported and whether this graph is selected by
	/// default.
	/// </summary>
	public bool SupportsTwoPlots { get; }

	public bool IsDefaultSelection { get; }

	public IObservable<bool> IsBusy { get; }
}
