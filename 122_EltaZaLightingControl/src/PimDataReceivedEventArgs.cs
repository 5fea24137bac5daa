/*
 * Pairs a port name with a string of received data, both held in readonly fields that the
 * constructor fixes.
 */
namespace EltaZa.LightingControl
{
    using System;

    public class PimDataReceivedEventArgs : EventArgs
    {
        public readonly String PortName;
        public readonly String Data;

        public PimDataReceivedEventArgs(String portName, String data)
        {
            this.PortName = portName;
            this.Data = data;
        }
    }
}
