/*
 * Hardware system wrapper exposing a single takes connectivity service.
 */
using MelraLin.Collect.Core.SensorPlate;

namespace TelnoRen.Model.Interfaces;

public interface IHardwareSystemTakes
{
    IHardwareSystemTakesConnectivityService ConnectivityService { get; }
}
