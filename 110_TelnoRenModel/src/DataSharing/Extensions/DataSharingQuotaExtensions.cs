using MelraLin.DomainModel.DataSharing.Definitions;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Services.Files;
using System;
using System.Linq;

namespace TelnoRen.Model.DataSharing.Extensions;

/// <summary>
/// Provides extension methods for checking data sharing quota limits.
/// </summary>
public static class DataSharingQuotaExtensions
{
	/// <summary>
	/// Checks if the daily quota has been exceeded based on the specified quota type.
	/// </summary>
	/// <param name="type">The quota type (Files, Megabytes, or Gigabytes).</param>
	/// <param name="unitOfWork">The unit of work for database access.</param>
	/// <param name="value">The quota value to check against.</param>
	/// <returns>True if quota is exceeded, false otherwise.</returns>
	public static bool CheckDailyQuota(this QuotaTypeEnum type, IUnitOfWork unitOfWork, long value) =>
		unitOfWork.DoReadOnly(context =>
		{
			// DateTime.Today is local midnight, so the day window follows the machine's local time
			// zone.
			var todayUploads = context.TakeCollects.Where(c => c.LastUpdate >= DateTime.Today);

			long? usedFromTakesCollected;
			switch (type)
			{
				case QuotaTypeEnum.Files:
					usedFromTakesCollected = todayUploads.Count();
					break;
				case QuotaTypeEnum.Megabytes:
				case QuotaTypeEnum.Gigabytes:
					// Megabytes and gigabytes both sum stored sizes; the limit below converts the
					// configured value to the same unit as Size.
					usedFromTakesCollected = todayUploads.Sum(c => c.Size);
					break;
				default:
					throw new NotImplementedException();
			}

			long limit;
			switch (type)
			{
				case QuotaTypeEnum.Gigabytes:
					limit = (long)FileSystemCleaningUtils.GigabytesToBytes(value);
					break;
				case QuotaTypeEnum.Megabytes:
					limit = (long)FileSystemCleaningUtils.MegabytesToBytes(value);
					break;
				case QuotaTypeEnum.Files:
					limit = value;
					break;
				default:
					throw new NotImplementedException();
			}

			// Strictly greater: reaching the limit exactly still allows another upload, e.g. 10
			// files used against a limit of 10 is not exceeded.
			return usedFromTakesCollected > limit;
		});
}
