/*
 * Holds the display name shown for a launch monitor. The name is built either from make and model
 * joined by a space ("A" and "B" give "A B") or from GetDescription of the identifier's device
 * type, and ToString returns just that name.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.Utils.Extensions;

namespace MelraLin.Collect.Core.LaunchMonitor
{
    public sealed record LaunchMonitorMetadata
    {
        public string DeviceDisplayName { get; set; }

        public LaunchMonitorMetadata(string make, string model)
        {
            DeviceDisplayName = make + " " + model;
        }

        public LaunchMonitorMetadata(LaunchMonitorIdentifier identifier)
        {
            DeviceDisplayName = identifier.Type.GetDescription();
        }

        public override string ToString()
        {
            return DeviceDisplayName;
        }
    }
}
