/*
 * Lists the kinds of criterion a SearchFilter can carry.
 */
namespace TelnoRen.Model.Common
{
    public enum SearchFilterType
    {
        Favorite,
        Club,
        LaunchMonitor
    }
}
