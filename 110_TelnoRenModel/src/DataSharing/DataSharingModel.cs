/*
 * Works out when data sharing runs next, whether today's upload quota is used up, and which takes
 * to upload. It also decides whether collection is on or the user should be asked for consent.
 * Every async call reads the definitions fresh from the definition model. Take queries run
 * read-only through the unit of work. A feature flag's latest value is combined with the privacy
 * and general settings for the two yes-or-no checks.
 */
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.DataSharing.Definitions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using Microsoft.EntityFrameworkCore;
using MotionCatalyst.Settings;
using TelnoRen.Model.DataSharing.Ef;
using TelnoRen.Model.DataSharing.Extensions;
using TelnoRen.Model.Interfaces.DataSharing;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace TelnoRen.Model.DataSharing;

public sealed class DataSharingModel(
	IDataSharingDefinitionModel definitionModel,
	ISettingsModel settingsModel,
	IDataSharingFlagsModel flagsModel,
	IUnitOfWork unitOfWork) : IDataSharingModel
{
	#region Private Fields

	private readonly IDataSharingDefinitionModel _dataSharingDefinition = definitionModel;
	private readonly ISettingsModel _settingsModel = settingsModel;
	private readonly IDataSharingFlagsModel _flagsModel = flagsModel;

	private readonly IUnitOfWork _unitOfWork = unitOfWork;

	#endregion Private Fields

	public async Task<DateTime> GetNextExecutionTime()

	{
		var definitions = await _dataSharingDefinition.GetDefinitions().ConfigureAwait(false);
		// With no definitions or no monitoring interval it waits 60 minutes; with EveryMinutes 15
		// it returns UTC now plus 15 minutes.
		return DateTime.UtcNow.AddMinutes(definitions?.Monitoring?.EveryMinutes ?? 60);
	}

	public async Task<bool> CheckQuotaExceeded()

	{
		var definitions = await _dataSharingDefinition.GetDefinitions().ConfigureAwait(false);
		// A missing daily quota type or value is reported as exceeded (true), not as unlimited.
		if (definitions?.Quota?.Daily?.Type == null || definitions.Quota.Daily.Value == null)
			return true;

		var quotaType = definitions.Quota.Daily.Type.Value;
		var quotaValue = definitions.Quota.Daily.Value.Value;

		return quotaType.CheckDailyQuota(_unitOfWork, quotaValue);
	}

	/// <summary>
	/// FirstOrDefault yields false if the flag has no value yet, and a null or false Consented also
	/// means off.
	/// </summary>
	public bool IsCollectActivated() => _flagsModel.IsEnabled.Latest().FirstOrDefault()
											&& _settingsModel.Privacy.DataSharing?.Consented == true;

	/// <summary>
	/// A null Consented means the user has not answered yet, so the prompt is wanted only then.
	/// </summary>
	public bool CheckShouldAskForConsent() => _flagsModel.IsEnabled.Latest().FirstOrDefault()
											&& _settingsModel.Privacy.DataSharing is not null
											&& _settingsModel.Privacy.DataSharing.Consented == null
											&& _settingsModel.General.ShowPromoteDownloadableRecording == false;

	public async Task<Dictionary<string, List<int>>> GetAvailableTakesForUpload()
	{
		var definitions = await _dataSharingDefinition.GetDefinitions().ConfigureAwait(false);
			if (definitions?.Criteria is null)
				return [];

		Dictionary<string, List<int>> response = [];
		foreach (var definition in definitions.Criteria)
		{
			// Ids picked by earlier criteria are passed on, so the order of Criteria decides which
			// name gets a take.
			var alreadySelectedTakeIds = response.Values
				.SelectMany(takes => takes)
				.ToList();

			var availableTakes = ProcessCriteria(definition, alreadySelectedTakeIds);
			// TryAdd keeps the first list for a duplicate name; a later list is dropped, and its
			// ids are not passed to the criteria after it.
			response.TryAdd(definition.Name, availableTakes);
		}

		return response;
	}

	/// <summary>
	/// Restrictions narrow the query first, then the filters and the sort run, and the limit comes
	/// last. The limit therefore keeps the first N takes in sorted order.
	/// </summary>
	private List<int> ProcessCriteria(DataSharingDefinition.CriteriaComposition criteria, List<int> alreadySelectedTakes)
	{
		return _unitOfWork.DoReadOnly(
			context =>
		{
			var queryable = context.Takes.AsNoTracking().AsQueryable();

			if (criteria.Restrictions is not null)
				foreach (var restriction in criteria.Restrictions)
					queryable = queryable.ApplyRestriction(restriction);

			// filters
			queryable = queryable.ApplyNotYetUploaded();
			queryable = queryable.ApplyAlreadySelectedTakes(alreadySelectedTakes);

			//sort
			queryable = queryable.ApplySort(criteria.Sort);

			//limit
			if (criteria.Limit.HasValue)
				queryable = queryable.Take(criteria.Limit.Value);

			// The query runs here, inside the read-only scope, and returns take ids only.
			return queryable.Select(s => s.Id).ToList();
		});
	}
}
