namespace Easy2AcquireCom {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Coclass interface of MatrixInputClass, the type a component of the device is cast to.
    /// </summary>
    [Guid("3D666422-2015-46A2-8689-369DFF52610C")]
    [CoClass(typeof(MatrixInputClass))]
    [ComImport]
    public interface MatrixInput : IMatrixInput {
    }
}
