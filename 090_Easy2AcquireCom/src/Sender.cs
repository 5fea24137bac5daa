namespace Easy2AcquireCom {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Coclass interface of SenderClass: the sender methods and its events.
    /// </summary>
    [Guid("CF872EF7-4014-450E-A796-74A7C103CDE7")]
    [CoClass(typeof(SenderClass))]
    [ComImport]
    public interface Sender : ISender, _ISenderEvents_Event {
    }
}
