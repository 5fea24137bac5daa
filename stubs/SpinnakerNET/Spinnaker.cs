// Stand-in for SpinnakerNET (FLIR Spinnaker .NET, device SDK, not served): the system, camera and image
// types as the callers use them. No Spinnaker runtime and no camera are present: the system lists no
// cameras and no interfaces, and nothing else is reached without a camera.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SpinnakerNET.GenApi;

namespace SpinnakerNET
{
    /// <summary>
    /// The SDK's error codes the callers tell apart.
    /// </summary>
    public enum Error
    {
        SPINNAKER_ERR_SUCCESS = 0,
        SPINNAKER_ERR_ERROR = -1001,
        SPINNAKER_ERR_NOT_INITIALIZED = -1002,
        SPINNAKER_ERR_INVALID_ADDRESS = -1004,
        SPINNAKER_ERR_ABORT = -1005,
        SPINNAKER_ERR_IO = -1010,
        SPINNAKER_ERR_TIMEOUT = -1011
    }

    public class SpinnakerException : Exception
    {
        public SpinnakerException(string message, Error errorCode = Error.SPINNAKER_ERR_ERROR) : base(message)
        {
            ErrorCode = errorCode;
        }

        public Error ErrorCode { get; }
    }

    public enum BufferOwnership
    {
        System,
        User,
        SystemBuffer = System,
        SystemOwned = System,
        BUFFER_OWNERSHIP_SYSTEM = System,
        SPINNAKER_BUFFER_OWNERSHIP_SYSTEM = System,
        UserOwned = User
    }

    public enum ManagedLoggingLevel
    {
        Off,
        Fatal,
        Alert,
        Critical,
        Error,
        Warning,
        Notice,
        Info,
        Debug,
        NotSet,
        LogLevelWarn = Warning
    }

    /// <summary>
    /// Transport layer kinds, as the callers tell GigE Vision and USB3 Vision devices apart.
    /// </summary>
    public enum DeviceType
    {
        Gev,
        U3V
    }

    public enum DeviceType_Value
    {
        GigEVision = DeviceType.Gev,
        USB3Vision = DeviceType.U3V
    }

    public enum ImageStatus
    {
        IMAGE_NO_ERROR,
        IMAGE_DATA_INCOMPLETE
    }

    public class ManagedLoggingEventData
    {
        public string Logger { get; init; } = string.Empty;
        public string Message { get; init; } = string.Empty;
        public ManagedLoggingLevel Level { get; init; }
        public Exception ExceptionObject { get; init; }
    }

    public abstract class ManagedLoggingEventHandler : IDisposable
    {
        public abstract void OnLogEvent(ManagedLoggingEventData loggingEventData);

        public virtual void Dispose()
        {
        }
    }

    public abstract class ManagedEventHandler : IDisposable
    {
        public virtual void Dispose()
        {
        }
    }

    public abstract class ManagedInterfaceEventHandler : ManagedEventHandler
    {
        protected abstract void OnDeviceArrival(IManagedCamera camera);
        protected abstract void OnDeviceRemoval(IManagedCamera camera);
    }

    public interface IChunkData
    {
        long Timestamp { get; }
    }

    public interface IManagedImage : IDisposable
    {
        uint Width { get; }
        uint Height { get; }
        uint Stride { get; }
        PixelFormatEnums PixelFormat { get; }
        IntPtr DataPtr { get; }
        ulong TimeStamp { get; }
        bool IsIncomplete { get; }
        bool HasChunkData { get; }
        IChunkData ChunkData { get; }
        ImageStatus ImageStatus { get; }
        ulong GetBufferSize();
    }

    public interface ITransportLayerDevice
    {
        IEnum DeviceType { get; }
        IString DeviceSerialNumber { get; }
        IString DeviceModelName { get; }
        IString DeviceVendorName { get; }
        IInteger GevDeviceMaximumPacketSize { get; }
        IBool GevDeviceIsWrongSubnet { get; }
        ICommand GevDeviceAutoForceIP { get; }
    }

    public interface IManagedCameraBase : IDisposable
    {
        INodeMap GetTLDeviceNodeMap();
    }

    public interface IManagedCamera : IManagedCameraBase
    {
        ICommand DeviceReset { get; }
        ITransportLayerDevice TLDevice { get; }
        IEnum PixelFormat { get; }
        IString DeviceModelName { get; }
        IString DeviceID { get; }
        IInteger Width { get; }
        IInteger Height { get; }
        IInteger PayloadSize { get; }
        IFloat AcquisitionFrameRate { get; }
        IEnum UserSetSelector { get; }
        IEnum UserSetDefault { get; }
        IBool GammaEnable { get; }
        IFloat Gamma { get; }
        IBool GevCurrentIPConfigurationDHCP { get; }
        IInteger GevPersistentDefaultGateway { get; }
        IInteger GevCurrentDefaultGateway { get; }
        ICommand UserSetLoad { get; }
        ICommand UserSetSave { get; }
        IBool IspEnable { get; }
        IInteger GevSCPSPacketSize { get; }
        IInteger GevPersistentIPAddress { get; }
        IInteger GevPersistentSubnetMask { get; }
        IInteger GevCurrentIPAddress { get; }
        IInteger GevCurrentSubnetMask { get; }
        IBool GevCurrentIPConfigurationPersistentIP { get; }
        IEnum ChunkSelector { get; }
        IBool ChunkModeActive { get; }
        IBool ChunkEnable { get; }
        ICommand TimestampLatch { get; }
        IInteger TimestampLatchValue { get; }
        IInteger Timestamp { get; }

        INodeMap Init();
        void DeInit();
        bool IsInitialized();
        bool IsValid();
        bool IsStreaming();
        void BeginAcquisition();
        void EndAcquisition();
        IManagedImage GetNextImage(ulong grabTimeout);
        void SetBufferOwnership(BufferOwnership ownership);
        ulong GetUserBufferCount();
        ulong GetUserBufferSize();
        void SetUserBuffers(IntPtr[] buffers, ulong bufferCount, ulong bufferSize);
        INodeMap GetNodeMap();
        INodeMap GetTLStreamNodeMap();
    }

    /// <summary>
    /// The cameras the system found: always empty here.
    /// </summary>
    public class ManagedCameraList : IReadOnlyList<IManagedCamera>, IDisposable
    {
        private readonly List<IManagedCamera> _cameras = new();

        public int Count => _cameras.Count;

        public IManagedCamera this[int index] => _cameras[index];

        public void Clear() => _cameras.Clear();

        public void Dispose() => Clear();

        public IEnumerator<IManagedCamera> GetEnumerator() => _cameras.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IManagedInterface : IDisposable
    {
        ManagedCameraList GetCameras();
    }

    /// <summary>
    /// The transport interfaces the system found: always empty here.
    /// </summary>
    public class ManagedInterfaceList : IReadOnlyList<IManagedInterface>, IDisposable
    {
        private readonly List<IManagedInterface> _interfaces = new();

        public int Count => _interfaces.Count;

        public IManagedInterface this[int index] => _interfaces[index];

        public void Clear() => _interfaces.Clear();

        public void Dispose() => Clear();

        public IEnumerator<IManagedInterface> GetEnumerator() => _interfaces.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public readonly struct LibraryVersion
    {
        public int major { get; init; }
        public int minor { get; init; }
        public int type { get; init; }
        public int build { get; init; }

        public override string ToString() => $"{major}.{minor}.{type}.{build}";
    }

    /// <summary>
    /// The Spinnaker system: with no runtime present it finds no cameras and no interfaces.
    /// </summary>
    public class ManagedSystem : IDisposable
    {
        /// <summary>
        /// The real ManagedSystem lists the cameras the Spinnaker runtime detects; this stub
        /// returns a new empty list on every call, so callers never get a camera to initialize.
        /// </summary>
        public ManagedCameraList GetCameras() => new();

        /// <summary>
        /// The real call lists the system's transport interfaces; here a new empty list comes back
        /// on every call, whatever update is.
        /// </summary>
        public ManagedInterfaceList GetInterfaces(bool update = true) => new();

        /// <summary>
        /// The system's transport-layer node map: there is no runtime, so it holds no node.
        /// </summary>
        public INodeMap GetTLNodeMap() => new EmptyNodeMap();

        private sealed class EmptyNodeMap : INodeMap
        {
            public INode this[string name] => null;

            public T GetNode<T>(string name) where T : class, INode => null;

            public IEnumerator<KeyValuePair<string, INode>> GetEnumerator() => Enumerable.Empty<KeyValuePair<string, INode>>().GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        /// <summary>
        /// The real call reports the installed library's version; this stub returns default, which
        /// ToString prints as 0.0.0.0.
        /// </summary>
        public LibraryVersion GetLibraryVersion() => default;

        /// <summary>
        /// Registration is ignored here, so a handler never gets device arrival or removal calls,
        /// unlike the real system, which delivers them to registered interface handlers.
        /// </summary>
        public void RegisterEventHandler(ManagedEventHandler handler) { }

        public void UnregisterEventHandler(ManagedEventHandler handler) { }

        /// <summary>
        /// Logging handlers are ignored as well: OnLogEvent is never called, unlike the real
        /// system, and the priority level set below has no effect.
        /// </summary>
        public void RegisterLoggingEventHandler(ManagedLoggingEventHandler handler) { }

        public void UnregisterLoggingEventHandler(ManagedLoggingEventHandler handler) { }

        public void SetLoggingEventPriorityLevel(ManagedLoggingLevel level) { }

        public void Dispose() { }
    }

    public static class SpinnakerEnums
    {
    }
}
