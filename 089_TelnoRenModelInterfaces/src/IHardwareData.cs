/*
 * Gathers the hardware recordings of one take: force plate, launch monitor and pressure pad data,
 * plus a list of video clips. It also holds the source file paths, a plate version number and a
 * flag, and Clear resets the whole set.
 */
using System.Collections.Generic;
using TelnoRen.Collect.Interfaces;

namespace TelnoRen.Model.Interfaces
{
    public interface IHardwareData
    {
        IForcePlateData ForcePlate { get; }
        ILaunchMonitorData LaunchMonitor { get; }
        IPressureData PressurePad { get; }
        IList<IVideoClip> Video { get; }

        ITake Take { get; }

        bool IsLinks { get; set; }
        string PressureDataFilePath { get; set; }
        string ForcePlateDataFilePath { get; set; }
        int MotionPlateVersion { get; set; }

        void Clear();
    }
}
