/*
 * Tells whether the launch monitor trigger is visible.
 */
namespace MelraLin.Collect.Core {
    public interface ILaunchMonitorTriggerVisibilityModel {
        bool  IsVisible { get; }
    }
}
