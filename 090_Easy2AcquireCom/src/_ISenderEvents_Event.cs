namespace Easy2AcquireCom {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Managed events of the _ISenderEvents source interface; _ISenderEvents_EventProvider connects
    /// each handler to the component's connection point.
    /// </summary>
    [ComEventInterface(typeof(_ISenderEvents), typeof(_ISenderEvents_EventProvider))]
    [ComVisible(false)]
    public interface _ISenderEvents_Event {
        event _ISenderEvents_OnStartEventHandler OnStart;
        event _ISenderEvents_OnTransferEventHandler OnTransfer;
        event _ISenderEvents_OnActivateEventHandler OnActivate;
        event _ISenderEvents_OnDeactivateEventHandler OnDeactivate;
        event _ISenderEvents_OnDisconnectEventHandler OnDisconnect;
        event _ISenderEvents_OnStopEventHandler OnStop;
    }
}
