namespace Easy2AcquireCom {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Coclass interface of DigitalInputClass, the type a component of the device is cast to.
    /// </summary>
    [Guid("1B9D7153-FCD7-4CC5-B5F3-BE64E00EE4BC")]
    [CoClass(typeof(DigitalInputClass))]
    [ComImport]
    public interface DigitalInput : IDigitalInput {
    }
}
