/*
 * Carries a connection state to IsConnectedChanged handlers in a readonly field set once by the
 * constructor.
 */
namespace EltaZa.LightingControl
{
    using System;

    public class IsConnectedChangedEventArgs : EventArgs
    {
        public readonly Boolean IsConnected;

        public IsConnectedChangedEventArgs(Boolean isConnected)
        {
            this.IsConnected = isConnected;
        }
    }
}
