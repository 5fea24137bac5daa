/*
 * Whether the online swing explorer is idle or working.
 */
namespace TelnoRen.ViewModel.Interfaces;

public enum SwingExplorerOnlineStates
{
    Default,
    Working,
}
