/*
 * Implements ILightingControl without driving any hardware. Light and dim commands do nothing and
 * report success, and trigger toggles raise TriggerEnabledChanged with trigger number 1 or 2.
 * Connect stores a port name, and about 50 ms later, on a background task, the device is marked
 * connected and IsConnectedChanged is raised.
 */
namespace MelraLin.Collect.Lights;

using System;
using System.Threading;
using System.Threading.Tasks;
using EltaZa.LightingControl;
using MelraLin.Utils.Extensions;
using global::MotionCatalyst.Logging;

public sealed class LightingControlDeviceFake : ILightingControl
{
    public LightingControlDeviceFake()
    {
        // With an empty port, UpdateIsConnectedAsync logs an error and returns until Connect
        // supplies a name.
        IsConnected = false;
        ComPort     = "";
    }

    public bool LightsOn(LightingTransition transition)
    {
        return true;
    }

    public bool LightsOff(LightingTransition transition)
    {
        return true;
    }

    public bool LightsDimToPercentage(uint dimPercentage)
    {
        return true;
    }

    public bool ToggleTrigger1(bool enabled)
    {
        TriggerEnabledChanged?.Invoke(this, new TriggerEnabledChangedEventArgs(1, enabled));
        return true;
    }

    public bool ToggleTrigger2(bool enabled)
    {
        TriggerEnabledChanged?.Invoke(this, new TriggerEnabledChangedEventArgs(2, enabled));
        return true;
    }

    public event EventHandler<IsConnectedChangedEventArgs>?        IsConnectedChanged;
    public event EventHandler<LightingControlErrorEventArgs>?      Error;
    public event EventHandler<TriggerEnabledChangedEventArgs>?     TriggerEnabledChanged;

    public void UpdateIsConnectedAsync()
    {
        if (string.IsNullOrEmpty(ComPort))
        {
            Log.Collect.Error("Call connect() with a valid COM port name first!");
            return;
        }

        // The handler runs on a thread-pool thread, not on the caller's, and the task is not
        // awaited.
        Task.Run(() =>
                {
                    Thread.Sleep(TimeSpan.FromMilliseconds(50));
                    IsConnected = true;
                    IsConnectedChanged?.Invoke(this, new IsConnectedChangedEventArgs(IsConnected));
                })
            .ForgetAsync();
    }

    public void PIM_Sleep() {}

    public void Connect(string comPortName)
    {
        // An empty or null name is ignored, which leaves the previous port and connection state
        // unchanged.
        if (string.IsNullOrEmpty(comPortName))
        {
            return;
        }

        ComPort = comPortName;
        UpdateIsConnectedAsync();
    }

    public bool IsConnected { get; private set; }

    public string ComPort { get; private set; }
}
