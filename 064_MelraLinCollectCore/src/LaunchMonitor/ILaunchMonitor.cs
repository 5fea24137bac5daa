/*
 * Defines the launch monitor model contract, which exposes its device and selected type and raises
 * events carrying the model itself, plus the launch monitor type enum whose StringValue attributes
 * give display names.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Text;

namespace MelraLin.Collect.Core.LaunchMonitor
{
    public interface ILaunchMonitorModel : IDataDeviceModel
    {
        ILaunchMonitorDevice Device { get; }

        LaunchMonitorType LaunchMonitorType { get; set; }

        event Action<ILaunchMonitorModel> DeviceTypeChanged;

        event Action<ILaunchMonitorModel> EnabledDisabled;
    }
    /// <summary>
    /// Values are set explicitly and skip 1, so casting the int 1 gives a value with no named
    /// member.
    /// </summary>
    public enum LaunchMonitorType
    {
        [StringValue("None")]
        None = 0,
        [StringValue("TrackMan")]
        Trackman = 2,
        [StringValue("GaldaRio")]
        Galdario = 3,
        [StringValue("BriteTix Sim")]
        BriteTix = 4,
        [StringValue("Foresight GC2")]
        ForeSightUSB = 5,
        [StringValue("Foresight GC2 (Sim)")]
        ForeSightSim = 6,
        [StringValue("Foresight GCQuad / GCHawk")]
        ForeSightGCQuad = 7,
        [StringValue("SkyTrak")]
        SkyTrak = 8,
    }
}
