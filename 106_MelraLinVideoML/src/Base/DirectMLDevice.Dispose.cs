#pragma warning disable CA1416

namespace MelraLin.Video.ML.Base;

public sealed partial class DirectMLDevice
{
    /// <summary>
    /// Drops the D3D12 device and the Adapter3 query interface; the factory and adapter stay as they are.
    /// </summary>
    public void Dispose()
    {
        _device12.Dispose();
        _adapter3?.Dispose();
    }
}
#pragma warning restore CA1416
