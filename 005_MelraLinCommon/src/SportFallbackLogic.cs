/*
 * Maps each listed activity to the sport it belongs to, the reverse of ActivityFallbackLogic;
 * activities not listed, including NONE, give SportEnum.NONE.
 */
using MelraLin.DomainModel.Core;

namespace MelraLin.Common;

public class SportFallbackLogic
{
	/// <summary>
	/// For every sport that has a default activity, feeding that activity back in returns the same
	/// sport, e.g. WATER gives BOATING, which gives WATER.
	/// </summary>
	public static SportEnum GetDefaultSportByActivity(ActivityEnum activity)
	{
		return activity switch
		{
			ActivityEnum.CYCLING_SINGLE or ActivityEnum.FITNESS_CYCLING or ActivityEnum.CYCLING_MULTI_PLAYER => SportEnum.CYCLING,
			ActivityEnum.RUNNING_SINGLE or ActivityEnum.RUNNING_TEAM => SportEnum.RUNNING,
			ActivityEnum.DOWNHILL or ActivityEnum.DOWNHILL_PARK => SportEnum.SKIING,
			ActivityEnum.BOATING => SportEnum.WATER,
			ActivityEnum.SWIMMING_POOL_NORMAL or ActivityEnum.LIDO_NORMAL or ActivityEnum.SWIMMING_POOL_PERSONAL or ActivityEnum.DELOFFRE_OPEN_WATER => SportEnum.SWIMMING,
			ActivityEnum.OUTDOOR_COUPLES
				or ActivityEnum.HIKING_NORMAL
				or ActivityEnum.CORPORATE
				or ActivityEnum.CITY_NORMAL
				or ActivityEnum.HIKING_REGIE
				or ActivityEnum.GAMIFICATION_CHALLENGE
				or ActivityEnum.METABETES
				or ActivityEnum.WORKOUT
				or ActivityEnum.GAMIFICATION_NO_TIME
				or ActivityEnum.WALK_SWIM_ACTIVITY
				or ActivityEnum.BIKE_WALK_ACTIVITY
				or ActivityEnum.BIKE_SWIM_ACTIVITY
				or ActivityEnum.LIDO_RACE
				or ActivityEnum.XTERNAL_DEVICE
				or ActivityEnum.ROWING
				or ActivityEnum.ROLLER_BLADE => SportEnum.OTHERS,
			_ => SportEnum.NONE
		};
	}
}
