/*
 * Launch monitor result for one stroke: its conditions, the measured data, the device type and the
 * time of impact. Import takes values from another instance, and Clear resets them.
 */
using TelnoRen.Collect.Interfaces;
using System;

namespace TelnoRen.Model.Interfaces
{
    public interface ILaunchMonitorData
    {
        // interface methods
        void Import(ILaunchMonitorData data);
        void Clear();

        // interface properties
        IStrokeConditions StrokeConditions { get; set; }
        IStrokeData StrokeData { get; set; }
        LaunchMonitorType DeviceType { get; set; }
        TimeSpan ImpactTime { get; set; }
    }
}
