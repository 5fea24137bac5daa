/*
 * Extends the data-agnostic device model with frame-typed data delivery. Subclasses supply the
 * data device and the start and stop logic, then call the protected raise helpers to fire
 * DataReceived, Started and Stopped.
 */
using System;
using System.Collections.Generic;

namespace TelnoRen.Collect.Interfaces
{
    public abstract class DeviceModelBase<TDataFrame> : DataAgnosticDeviceModelBase, IDataDeviceModel<TDataFrame>
    {
        public abstract IDataDevice DataDevice { get; }

        public abstract void Start();
        public abstract void Stop();


        public event DataReceivedEventHandler2<TDataFrame> DataReceived;
        public event EventHandler Started;
        public event EventHandler Stopped;


        protected DeviceModelBase()
        {
        }

        protected void RaiseDataReceived(IList<TDataFrame> frames)
        {
            // Copying the delegate to a local before the null check means a handler removed on
            // another thread between the check and the call cannot cause a null invocation.
            DataReceivedEventHandler2<TDataFrame> h = DataReceived;
            if (h != null) h(this, new DataReceivedEventArgs2<TDataFrame>(frames));
        }

        protected void RaiseStarted()
        {
            EventHandler h = Started;
            if (h != null) h(this, null);
        }

        protected void RaiseStopped()
        {
            EventHandler h = Stopped;
            if (h != null) h(this, null);
        }

        /// <summary>
        /// Satisfies the base class's abstract Device by returning whatever DataDevice returns, so
        /// subclasses implement only the typed property.
        /// </summary>
        public override IDataAgnosticDevice Device { get { return DataDevice; } }
    }
}
