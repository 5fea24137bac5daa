/*
 * Chooses imperial or metric units; the default value, zero, is Imperial.
 */
namespace TelnoRen.Common
{
    public enum UnitSystem
    {
        Imperial = 0,
        Metric = 1
    }
}
