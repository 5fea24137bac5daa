/*
 * Declares the contract for a lighting controller: connection state and port, light and trigger
 * commands that each return a bool, and three events whose argument types are declared alongside
 * it.
 */
namespace EltaZa.LightingControl
{
    using System;

    public interface ILightingControl
    {
        event EventHandler<IsConnectedChangedEventArgs> IsConnectedChanged;
        event EventHandler<LightingControlErrorEventArgs> Error;
        event EventHandler<TriggerEnabledChangedEventArgs> TriggerEnabledChanged;

        bool IsConnected { get; }
        string ComPort { get; }

        bool LightsOn(LightingTransition transition);
        bool LightsOff(LightingTransition transition);
        /// <summary>
        /// The interface puts no range on dimPercentage, so any bound is left to each
        /// implementation.
        /// </summary>
        bool LightsDimToPercentage(uint dimPercentage);
        bool ToggleTrigger1(bool enabled);
        bool ToggleTrigger2(bool enabled);
        void UpdateIsConnectedAsync();
        void PIM_Sleep();
        void Connect(string comPortName);
    }
}
