namespace Easy2AcquireCom {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Coclass interface of DeviceClass: what DeviceManager.GetCurrentDevice hands out.
    /// </summary>
    [Guid("B543E132-DD44-40CB-AD47-A7C8E334932F")]
    [CoClass(typeof(DeviceClass))]
    [ComImport]
    public interface Device : IDevice {
        /// <summary>
        /// Bits of the int that IDevice.Transfer returns; TransferResultNewQuant is set when new
        /// data is ready (Transfer.TransferDataReady).
        /// </summary>
        public enum TransferResultEnum {
            TransferResultNewQuant = Easy2AcquireCom.Transfer.TransferDataReady,
        }
    }
}
