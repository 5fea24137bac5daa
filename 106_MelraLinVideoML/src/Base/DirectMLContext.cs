using System.Runtime.InteropServices;
using Microsoft.ML.OnnxRuntime;
using SharpDX.Direct3D12;

#pragma warning disable CA1416

namespace MelraLin.Video.ML.Base;

/// <summary>
/// Per-session DirectML context that uses a dedicated D3D12 command queue and DML device
/// while sharing the underlying D3D12 device from <see cref="DirectMLDevice"/>.
/// </summary>
public sealed class DirectMLContext : IDisposable
{
    /// <summary>
    /// Three handles here are released in Dispose: the DML device is released there, the command
    /// queue is disposed there, and the D3D12 device only when it is owned.
    /// </summary>
    private readonly CommandQueue _commandQueue;
    private readonly IntPtr _dmlDevice;
    private readonly OrtDmlApi _dmlApi;
    /// <summary>
    /// Null when the context borrows a shared device. Only a device this context built itself is
    /// disposed with it.
    /// </summary>
    private readonly DirectMLDevice? _ownedDevice;

    /// <summary>
    /// Creates a context using a shared <see cref="DirectMLDevice"/>. The D3D12 device is shared;
    /// only the command queue and DML device are per-session.
    /// </summary>
    public DirectMLContext(DirectMLDevice sharedDevice)
    {
        _dmlApi = sharedDevice.DmlApi;

        CommandQueueDescription cmdQueueDesc = new(
            CommandListType.Direct,
            CommandQueueFlags.None
        );
        // Each context gets its own Direct queue on the shared D3D12 device, so sessions submit
        // work on separate queues.
        _commandQueue = sharedDevice.Device12.CreateCommandQueue(cmdQueueDesc);

        // DML_FEATURE_LEVEL_6_4 is requested. If the driver's DirectML cannot supply that level,
        // the failed HRESULT is thrown here and no context is made.
        DML.DMLCreateDevice1(
            sharedDevice.Device12,
            sharedDevice.Debug
                ? DML.CreateDeviceFlags.Debug
                : DML.CreateDeviceFlags.None,
            DML.FeatureLevel.DML_FEATURE_LEVEL_6_4,
            DML.IDMLDeviceGuid,
            out _dmlDevice
        ).ThrowIfFailed();

        global::MotionCatalyst.Logging.Log.Analysis.Debug("Created per-session DirectML context with dedicated command queue");
    }

    /// <summary>
    /// Creates a context with its own DirectMLDevice.
    /// </summary>
    public DirectMLContext(bool debug, int deviceId)
    {
        // The device is built before the queue and the DML device, because both are created from
        // its Device12.
        _ownedDevice = new DirectMLDevice(debug, deviceId);
        _dmlApi = _ownedDevice.DmlApi;

        CommandQueueDescription cmdQueueDesc = new(
            CommandListType.Direct,
            CommandQueueFlags.None
        );
        _commandQueue = _ownedDevice.Device12.CreateCommandQueue(cmdQueueDesc);

        DML.DMLCreateDevice1(
            _ownedDevice.Device12,
            debug
                ? DML.CreateDeviceFlags.Debug
                : DML.CreateDeviceFlags.None,
            DML.FeatureLevel.DML_FEATURE_LEVEL_6_4,
            DML.IDMLDeviceGuid,
            out _dmlDevice
        ).ThrowIfFailed();
    }

    /// <summary>
    /// The per-session command queue.
    /// </summary>
    public CommandQueue DmlCommandQueue => _commandQueue;

    public void AppendExecutionProvider(SessionOptions sessionOptions)
    {
        // The DML device and the queue are handed to ONNX Runtime by raw pointer. This context
        // must outlive every session built from these options.
        OrtHacks.VerifySuccess(_dmlApi.SessionOptionsAppendExecutionProvider_DML1(
            sessionOptions.DangerousGetHandle(),
            _dmlDevice,
            _commandQueue.NativePointer
        ));
    }

    public void Dispose()
    {
        // The DML device came from DMLCreateDevice1 as a raw COM pointer, so it is released by
        // hand. It goes first, before the queue and the D3D12 device it was created on.
        Marshal.Release(_dmlDevice);

        _commandQueue.Dispose();
        _ownedDevice?.Dispose(); // only dispose if we own the device
    }
}
#pragma warning restore CA1416
