namespace Easy2AcquireCom {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Coclass interface of AnalogInputClass, the type a component of the device is cast to.
    /// </summary>
    [Guid("89446FE8-4DE0-4372-8ECA-26D78D0CE1D2")]
    [CoClass(typeof(AnalogInputClass))]
    [ComImport]
    public interface AnalogInput : IAnalogInput {
    }
}
