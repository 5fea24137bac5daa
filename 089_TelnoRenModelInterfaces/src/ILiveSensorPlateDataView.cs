/*
 * Live sensor plate view that raises DataUpdated and passes itself to handlers, so they can read
 * the active layout and the centre of pressure from the sender.
 */
using System;

namespace TelnoRen.Model.Interfaces
{

    public interface ILiveSensorPlateDataView : IDisposable
    {
        event Action<ILiveSensorPlateDataView> DataUpdated;

        TelnoRen.Model.ProgramSettings.Program.DeviceLayoutSetting ActiveLayout { get; }

        TelnoRen.Model.Interfaces.Analysis.ICenterOfPressureView CenterOfPressure { get; }

    }

}
