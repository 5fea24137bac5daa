/*
 * Defines an enumeration of two unit systems, imperial and metric.
 */
namespace TelnoRen.Model.Common
{
	public enum UnitSystem
	{
		Imperial,
		Metric
	}
}
