/*
 * Exposes a take's stored shaft fitting as shared observables that reload whenever the feature
 * flag turns on or a new suggestion is saved. The constructor builds SuggestedShaft from a refresh
 * subject combined with the flag, loading through the unit of work, and Shaft projects each result
 * to its description. GetAndSaveShaftFitting asks the service for a suggestion, persists it, then
 * pushes the refresh subject so subscribers reload. Both paths report progress through the shared
 * busy subject.
 */
using System.Data;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;
using MotionCatalyst.Logging;
using TelnoRen.Model.Entities.Golf;
using TelnoRen.Model.Interfaces.Analysis.ShaftFitting;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Analysis.ShaftFitting;

public sealed class PelviRaAnalysis : IPelviRaAnalysis
{
	bool _isDisposed;
	readonly int _takeId;
	readonly IPelviRaService _pelviRaService;
	readonly IUnitOfWork _unitOfWork;

	readonly DisposableGroup _cds = new();
	/// <summary>
	/// Starts false and replays the latest busy state to new subscribers; both the load pipeline
	/// and GetAndSaveShaftFitting write to it.
	/// </summary>
	readonly BehaviorSubject<bool> _isBusyObs = new(false);
	readonly Subject<Unit> _refreshTrigger = new();

	public PelviRaAnalysis(
	   int takeId,
	   IPelviRaService pelviRaService,
	   IUnitOfWork unitOfWork,
	   IFeatureFlagsModel featureFlagsModel)
	{
		_takeId = takeId;
		_pelviRaService = pelviRaService;
		_unitOfWork = unitOfWork;

		// Combine refresh trigger with feature flag state
		// This way, we refresh immediately when EITHER the flag changes OR we manually refresh
		SuggestedShaft = _refreshTrigger
			.StartWith(Unit.Default) // Always run at least once on subscribe
			.CombineLatest(
				(IObservable<bool>)featureFlagsModel.Analysis.IsShaftFittingPelviRaEnabled,
				(_, isEnabled) => isEnabled
			)
			.Where(isEnabled => isEnabled) // Only proceed if flag is on
			.SelectMany(async _ =>
			{
				_isBusyObs.OnNext(true);
				var result = await _unitOfWork.DoAsync(db => db.GetShaftFitting(_takeId));
				_isBusyObs.OnNext(false);
				return result;
			})
			.Replay(1)
			.RefCount();

		// An empty fitting maps to an empty description rather than being filtered out, so
		// subscribers see the absence.
		Shaft = SuggestedShaft
		   .Select(
			shaft =>
				shaft.HasValue
					? shaft.Value.Shaft
					: Optional<PelviRaShaftDescription>.None
		   )
		   .Replay(1)
		   .RefCount();
	}

	public async Task GetAndSaveShaftFitting()
	{
		_isBusyObs.OnNext(true);
		try
		{
			var suggestedShaft = await _pelviRaService.GetSuggestedShaft()
			   .ConfigureAwait(false);
			// An empty suggestion saves nothing and pushes no refresh, but the finally block still
			// clears the busy flag.
			if (suggestedShaft.HasValue)
			{
				await _unitOfWork.DoAsync(
									 db =>
									 {
										 db.UpdateShaftFittingForPelviRa(_takeId, suggestedShaft);
									 }
								 )
								.ConfigureAwait(false);

				// Manually trigger analysis refresh
				_refreshTrigger.OnNext(Unit.Default);
			}
		}
		finally
		{
			_isBusyObs.OnNext(false);
		}
	}

	public IObservable<Optional<PelviRaSuggestedShaft>> SuggestedShaft { get; }
	public IObservable<Optional<PelviRaShaftDescription>> Shaft { get; }
	public IObservable<bool> IsBusy => _isBusyObs;

	public void Dispose()
	{
		// Makes repeated Dispose calls no-ops.
		if (_isDisposed)
			return;

		try
		{
			_cds?.Dispose();
			_isBusyObs?.Dispose();
			_refreshTrigger?.Dispose();
		}
		finally
		{
			_isDisposed = true;
		}
	}
}
