/*
 * Picks one default activity for each sport; any sport not listed, such as NONE, yields
 * ActivityEnum.NONE.
 */
using MelraLin.DomainModel.Core;

namespace MelraLin.Common;

public class ActivityFallbackLogic
{
	public static ActivityEnum GetDefaultActivityEnumBySport(SportEnum sportEnum)
	{
		// Each result maps back to its own sport in SportFallbackLogic, e.g. SKIING to DOWNHILL to
		// SKIING.
		return sportEnum switch
		{
			SportEnum.CYCLING => ActivityEnum.CYCLING_SINGLE,
			SportEnum.RUNNING => ActivityEnum.RUNNING_SINGLE,
			SportEnum.SKIING => ActivityEnum.DOWNHILL,
			SportEnum.WATER => ActivityEnum.BOATING,
			SportEnum.SWIMMING => ActivityEnum.SWIMMING_POOL_NORMAL,
			SportEnum.OTHERS => ActivityEnum.HIKING_NORMAL,
			_ => ActivityEnum.NONE
		};
	}
}
