namespace Easy2AcquireCom {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Coclass interface of MotionInputClass, the type a component of the device is cast to.
    /// </summary>
    [Guid("771CB108-3E82-4247-9F78-B93744D9E8B7")]
    [CoClass(typeof(MotionInputClass))]
    [ComImport]
    public interface MotionInput : IMotionInput {
    }
}
