/*
 * Launch monitor pages: Trajectory is 0, Main 1, Club 2, and Page2 to Page4 are 3 to 5.
 */
namespace TelnoRen.ViewModel.Interfaces;

public enum LaunchMonitorViewTypes
{
    Trajectory = 0,
    Main,
    Club,
    Page2,
    Page3,
    Page4,
}
