/*
 * Bundles an error flag, port name, message and optional exception into a payload for the Error
 * event, with every field readonly.
 */
namespace EltaZa.LightingControl
{
    using System;

    public class LightingControlErrorEventArgs : EventArgs
    {
        public readonly Boolean IsError;
        public readonly String PortName;
        public readonly String ErrorMessage;
        public readonly Exception Exception;

        /// <summary>
        /// Exception defaults to null, so handlers should check it before use when a caller passes
        /// none.
        /// </summary>
        public LightingControlErrorEventArgs(Boolean isError, String portName, String errorMessage, Exception exception = null)
        {
            this.IsError = isError;
            this.PortName = portName;
            this.ErrorMessage = errorMessage;
            this.Exception = exception;
        }
    }
}
