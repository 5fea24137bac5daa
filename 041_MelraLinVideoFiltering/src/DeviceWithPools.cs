using System;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.Direct3D12;
using SharpDX.DXGI;
using TelnoRen.Utilities.Ref;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Core.GPU;
using MotionCatalyst.Logging;
using Buffer = SharpDX.Direct3D11.Buffer;
using Resource = SharpDX.Direct3D12.Resource;
using ResourceFlags = SharpDX.Direct3D12.ResourceFlags;
using ResourceDimension = SharpDX.Direct3D12.ResourceDimension;
using Fence = SharpDX.Direct3D12.Fence;
using FenceFlags = SharpDX.Direct3D12.FenceFlags;
using TextureLayout = SharpDX.Direct3D12.TextureLayout;

namespace MelraLin.Video.Filtering
{
    /// <summary>
    /// Encapsulates a D3D11 device with associated texture pools for efficient frame processing.
    /// Supports both standard D3D11 devices and D3D11On12 devices.
    /// </summary>
    public sealed class DeviceWithPools : IDisposable
    {
        /// <summary>
        /// Cache identity for this device, captured at construction.
        /// </summary>
        public DeviceWithPoolsKey PoolKey { get; }

        /// <summary>
        /// The creation-time adapter identity. Equivalent to
        /// <see cref="PoolKey"/>.<see cref="DeviceWithPoolsKey.AdapterIdentity"/>.
        /// </summary>
        public AdapterIdentity? CreationIdentity => PoolKey.AdapterIdentity;

        private bool _isDisposed;
        private readonly bool _ownsDevice;
        private readonly DeviceContext _immediateContext;

        // D3D12 resources (optional, only when D3D12 is available)
        private readonly SharpDX.Direct3D12.Device? _device12;
        private readonly Device11On12? _device11On12;
        private readonly CommandQueue? _commandQueue;

        // Async compute resources
        private readonly CommandQueue? _computeQueue;
        private readonly Fence? _computeFence;
        private long _computeFenceValue;
        private readonly System.Threading.EventWaitHandle? _computeFenceEvent;

        // Direct-queue fence, the counterpart of the compute fence for the direct queue.
        private readonly Fence? _directFence;
        private long _directFenceValue;
        private readonly System.Threading.EventWaitHandle? _directFenceEvent;

        // Keep factory and adapter alive for D3D12
        private readonly Factory4? _factory;
        private Adapter? _adapter;
        private bool _ownsAdapter;

        public SharpDX.Direct3D11.Device Device { get; }

        /// <summary>
        /// D3D12 device. Null if only D3D11 is available.
        /// </summary>
        public SharpDX.Direct3D12.Device? Device12 => _device12;

        /// <summary>
        /// D3D11on12 device for interop with D3D12 resources. Null if only D3D11 is available.
        /// </summary>
        public Device11On12? Device11On12 => _device11On12;

        /// <summary>
        /// Whether zero-copy interop is available (a D3D12 device exists).
        /// </summary>
        public bool SupportsZeroCopy => _device12 != null;

        /// <summary>
        /// D3D12 compute command queue. Null if async compute is not available.
        /// </summary>
        public CommandQueue? ComputeQueue => _computeQueue;

        /// <summary>
        /// Whether a D3D12 compute queue is available.
        /// </summary>
        public bool SupportsAsyncCompute => _computeQueue != null;

        /// <summary>
        /// Fence signalled on the D3D12 direct queue. Null if not available.
        /// </summary>
        public Fence? DirectFence => _directFence;

        // Device pools
        public RefObjectPool<SharpDX.Direct3D11.Texture2D, Texture2DDescription> StagingTexture2DPool { get; set; } = null!;

        public RefObjectPool<Buffer, BufferDescription> StagingBufferPool { get; set; } = null!;

        public RefObjectPool<SharpDX.Direct3D11.Texture2D, Texture2DDescription> RenderTargetTexture2DPool { get; set; } = null!;

        /// <param name="driverType">Hardware or Hybrid driver type</param>
        /// <param name="flags">Device creation flags</param>
        /// <param name="tryD3D12First">True to attempt D3D12/D3D11on12 creation, false to skip</param>
        /// <param name="adapter">Specific adapter to use for device creation (null for default)</param>
        public DeviceWithPools(
            DriverType driverType,
            DeviceCreationFlags flags,
            bool tryD3D12First = true,
            Adapter? adapter = null)
            : this(driverType, flags, tryD3D12First, adapter, adoptAdapter: false)
        {
        }

        private readonly bool _ownsDevice12 = true;
        private readonly bool _ownsCommandQueue = true;

        /// <summary>
        /// Wraps an existing D3D12 device and its command queue, creating D3D11on12 on top of it.
        /// </summary>
        /// <param name="sharedDevice12">Existing D3D12 device to wrap</param>
        /// <param name="sharedCommandQueue">Existing D3D12 command queue (must belong to sharedDevice12)</param>
        public DeviceWithPools(SharpDX.Direct3D12.Device sharedDevice12, CommandQueue sharedCommandQueue)
        {
            _device12 = sharedDevice12;
            // The shared D3D12 device stays with its caller; Dispose checks this flag and never
            // releases it. The direct fence created on it below is still owned and disposed here.
            _ownsDevice12 = false; // Don't dispose D3D12 device — we don't own it
            // Take our own reference on the shared queue so releasing our wrapper
            // does not release the caller's reference.
            {
                // AddRef before wrapping gives this instance its own reference to the caller's
                // queue, so disposing _commandQueue when _ownsCommandQueue is true releases only
                // that reference and the caller's queue stays alive.
                var queuePtr = sharedCommandQueue.NativePointer;
                System.Runtime.InteropServices.Marshal.AddRef(queuePtr);
                _commandQueue = new CommandQueue(queuePtr);
            }
            _ownsCommandQueue = true;

            // Derive the pool-key identity from the wrapped D3D12 device.
            PoolKey = BuildPoolKeyFromD3D12(sharedDevice12);

            // Wrap the D3D12 device with D3D11on12 on top of it.
            var creationFlags = DeviceCreationFlags.PreventThreadingOptimizations | DeviceCreationFlags.BgraSupport;
            // The caller's queue object is passed as the D3D11on12 queue, so D3D11 work goes onto
            // the same queue the caller submits to. Passing a null adapter lets D3D11on12 use the
            // adapter of the D3D12 device.
            Device = SharpDX.Direct3D11.Device.CreateFromDirect3D12(
                sharedDevice12,
                creationFlags,
                new[] { FeatureLevel.Level_11_1, FeatureLevel.Level_11_0 },
                null, // Don't specify adapter for D3D11on12
                sharedCommandQueue);
            _ownsDevice = true;

            // QueryInterface failure is only logged. _device11On12 stays null, and the shared-heap
            // texture methods then return null instead of throwing.
            try
            {
                _device11On12 = Device.QueryInterface<Device11On12>();
            }
            catch (Exception ex)
            {
                Log.Video.Warn(ex, "DeviceWithPools: could not obtain D3D11On12 from shared D3D12 device");
            }

            // Create the direct-queue fence on the shared device so SignalDirectFence works.
            try
            {
                // This constructor creates no compute queue or compute fence, so
                // SignalComputeFence throws and IsComputeFenceComplete always reports true on such
                // an instance.
                _directFence = sharedDevice12.CreateFence(0, FenceFlags.None);
                _directFenceEvent = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset);
            }
            catch (Exception ex)
            {
                // If the fence or event fails, both are dropped so the pair is all or nothing;
                // SignalDirectFence and WaitForDirectFence then throw instead of using half of it.
                Log.Video.Warn(ex, "DeviceWithPools: could not create direct-queue fence on shared D3D12 device");
                _directFence?.Dispose();
                _directFence = null;
                _directFenceEvent?.Dispose();
                _directFenceEvent = null;
            }

            _immediateContext = Device.ImmediateContext;
            InitializePools();
            Log.Video.Debug("Created D3D11On12 device on shared D3D12 device for DML zero-copy");
        }

        /// <summary>
        /// On any failure the key falls back to default, so devices whose adapter cannot be queried
        /// all share one default key.
        /// </summary>
        static DeviceWithPoolsKey BuildPoolKeyFromD3D12(SharpDX.Direct3D12.Device device12)
        {
            try
            {
                using var dxgiDev = device12.QueryInterface<SharpDX.DXGI.Device>();
                using var adapter = dxgiDev.GetParent<Adapter>();
                var identity = AdapterIdentity.FromAdapter(adapter, -1);
                // The requested-parameter fields are fixed values, Hardware with no flags and
                // tryD3D12First true, so this key reads as a D3D12-first hardware device on that
                // adapter.
                return new DeviceWithPoolsKey(
                    SharpDX.Direct3D.DriverType.Hardware,
                    DeviceCreationFlags.None,
                    true,
                    identity);
            }
            catch (Exception ex)
            {
                Log.Video.Warn(ex, "DeviceWithPools: could not query adapter from shared D3D12 device");
                return default;
            }
        }

        /// <summary>
        /// The key comes from the requested parameters, not from the device that ends up created,
        /// so a D3D12 request that falls back to D3D11 still keys with tryD3D12First set.
        /// </summary>
        internal DeviceWithPools(
            DriverType driverType,
            DeviceCreationFlags flags,
            bool tryD3D12First,
            Adapter? adapter,
            bool adoptAdapter)
        {
            // Capture the pool identity up front, derived from the requested parameters.
            PoolKey = new DeviceWithPoolsKey(
                driverType,
                flags,
                tryD3D12First,
                adapter is null ? (AdapterIdentity?)null : AdapterIdentity.FromAdapter(adapter, -1));

            // Build effective flags
            DeviceCreationFlags effectiveFlags = flags | DeviceCreationFlags.PreventThreadingOptimizations;

            // Try D3D12 first (only for hardware devices)
            if (driverType == DriverType.Hardware && tryD3D12First)
            {
                // Every D3D12 object is created in order inside this try, and a failure at any
                // step unwinds all of them in the catch before the plain D3D11 fallback.
                try
                {
                    Log.Video.Debug("Attempting D3D12 device creation");
                    
                    // Create DXGI factory and adapter
                    if (adapter is not null)
                    {
                        _adapter = adapter;
                        // A caller-given adapter is released by Dispose only when adoptAdapter is
                        // true; otherwise ownership stays with the caller.
                        _ownsAdapter = adoptAdapter;
                    }
                    else
                    {
                        _factory = new Factory4();
                        // With no adapter given, adapter 0 of a new factory is used. The factory
                        // is kept in a field so Dispose can release it with the adapter.
                        _adapter = _factory.GetAdapter(0);
                        _ownsAdapter = true;
                    }
                    
                    // Create D3D12 device
                    _device12 = new SharpDX.Direct3D12.Device(_adapter, FeatureLevel.Level_11_0);
                    Log.Video.Debug("D3D12 device created successfully");
                    
                    // Create D3D12 direct command queue (3D/graphics lane)
                    var queueDesc = new CommandQueueDescription(CommandListType.Direct, CommandQueueFlags.None);
                    _commandQueue = _device12.CreateCommandQueue(queueDesc);

                    // Create D3D12 compute command queue (async compute lane)
                    var computeQueueDesc = new CommandQueueDescription(CommandListType.Compute, CommandQueueFlags.None);
                    _computeQueue = _device12.CreateCommandQueue(computeQueueDesc);

                    // Create compute fence
                    _computeFence = _device12.CreateFence(0, FenceFlags.None);
                    _computeFenceEvent = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset);

                    // Create direct-queue fence
                    _directFence = _device12.CreateFence(0, FenceFlags.None);
                    _directFenceEvent = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset);

                    // Create D3D11on12 device
                    Device = SharpDX.Direct3D11.Device.CreateFromDirect3D12(
                        _device12,
                        effectiveFlags | DeviceCreationFlags.BgraSupport,
                        new[] { FeatureLevel.Level_11_1, FeatureLevel.Level_11_0 },
                        _adapter,
                        _commandQueue);
                    // QueryInterface throws inside the try when Device11On12 is missing, so
                    // reaching this line means the D3D12 path worked completely.
                    _device11On12 = Device.QueryInterface<Device11On12>();
                    _ownsDevice = true;
                    LogAdapterInfo(Device, _adapter);
                    Log.Video.Debug("D3D11On12 device created successfully");
                }
                catch (Exception ex)
                {
                    // Only the message is logged here. The exception itself is kept for the
                    // device-lost check on the fallback below.
                    Log.Video.Warn($"D3D12 device creation failed, falling back to D3D11: {ex.Message}");

                    // Clean up D3D12 resources
                    _directFenceEvent?.Dispose();
                    _directFenceEvent = null;
                    _directFence?.Dispose();
                    _directFence = null;
                    _computeFenceEvent?.Dispose();
                    _computeFenceEvent = null;
                    _computeFence?.Dispose();
                    _computeFence = null;
                    _computeQueue?.Dispose();
                    _computeQueue = null;
                    // The fields are nulled after dispose so the object reports no D3D12 support,
                    // and Dispose does not release these objects a second time.
                    _device12?.Dispose();
                    _device12 = null;

                    _commandQueue?.Dispose();
                    _commandQueue = null;

                    _device11On12?.Dispose();
                    _device11On12 = null;

                    // Only dispose owned adapters
                    if (_ownsAdapter && _adapter != adapter)
                    {
                        _adapter?.Dispose();
                    }
                    _adapter = null;
                    _ownsAdapter = false;

                    _factory?.Dispose();
                    _factory = null;

                    // Fallback to standard D3D11 device.
                    try
                    {
                        if (adapter is not null)
                        {
                            // The plain D3D11 path drops BgraSupport, which was only added for
                            // D3D11on12.
                            Device = new SharpDX.Direct3D11.Device(adapter, effectiveFlags);
                            _adapter = adapter;
                            _ownsAdapter = adoptAdapter;
                        }
                        else
                        {
                            Device = new SharpDX.Direct3D11.Device(driverType, effectiveFlags);
                        }
                    }
                    catch (Exception devEx) when (DeviceLost.IsDeviceLost(ex))
                    {
                        // The fallback device create failed after a device-lost failure,
                        // so report both causes together.
                        throw DeviceLost.FallbackFailedAfterDeviceLost(ex, devEx);
                    }
                    _ownsDevice = true;
                    LogAdapterInfo(Device, adapter);
                }
            }
            else
            {
                // Create standard D3D11 device.
                if (adapter is not null)
                {
                    Device = new SharpDX.Direct3D11.Device(adapter, effectiveFlags);
                    _adapter = adapter;
                    _ownsAdapter = adoptAdapter;
                }
                else
                {
                    Device = new SharpDX.Direct3D11.Device(driverType, effectiveFlags);
                }
                _ownsDevice = true;
                LogAdapterInfo(Device, adapter);
            }

            // This runs on every creation path, so the pools always bind to the final Device,
            // whichever path created it.
            _immediateContext = Device.ImmediateContext;
            InitializePools();
        }

        /// <summary>
        /// With ownsDevice false, Dispose releases only the pools and never the device. No D3D12
        /// device or queue is held, so the fence and zero-copy methods report no support.
        /// </summary>
        public DeviceWithPools(SharpDX.Direct3D11.Device device, bool ownsDevice = false)
        {
            Device = device;
            _ownsDevice = ownsDevice;
            _immediateContext = device.ImmediateContext;

            // For wrapped devices, check if it's a D3D11on12 device
            // Try to get D3D11on12 interface from the D3D11 device
            try
            {
                // The QueryInterface succeeds only on a device built through D3D11on12. A plain
                // D3D11 device leaves the field null.
                _device11On12 = device.QueryInterface<Device11On12>();
            }
            catch
            {
                // Not a D3D11on12 device, which is fine
            }

            PoolKey = BuildPoolKeyFromDevice(device);

            InitializePools();
        }

        static DeviceWithPoolsKey BuildPoolKeyFromDevice(SharpDX.Direct3D11.Device device)
        {
            Adapter? adapter = null;
            try
            {
                using var dxgiDevice = device.QueryInterface<SharpDX.DXGI.Device>();
                adapter = dxgiDevice.GetParent<Adapter>();
                var identity = AdapterIdentity.FromAdapter(adapter, -1);
                // The key records tryD3D12First as false even when the wrapped device is
                // D3D11on12, so it does not match keys from the D3D12 paths.
                return new DeviceWithPoolsKey(
                    DriverType.Hardware,
                    DeviceCreationFlags.None,
                    false,
                    identity);
            }
            catch (Exception ex)
            {
                Log.Video.Warn(ex, "DeviceWithPools wrapping ctor: could not query adapter identity; PoolKey will be default");
                return default;
            }
            finally
            {
                // GetParent returns a new reference, so it is released here on both success and
                // failure.
                adapter?.Dispose();
            }
        }

        /// <summary>
        /// Resolves the adapter from the device's DXGI chain (unless given) and logs its
        /// identity (description + LUID) at Info.
        /// </summary>
        private static void LogAdapterInfo(SharpDX.Direct3D11.Device device, Adapter? knownAdapter)
        {
            // Only an adapter fetched here is released. A known adapter belongs to the caller or
            // to this instance's fields.
            Adapter? owned = null;
            try
            {
                Adapter? adapter = knownAdapter;
                if (adapter is null)
                {
                    using var dxgiDevice = device.QueryInterface<SharpDX.DXGI.Device>();
                    owned = dxgiDevice.GetParent<Adapter>();
                    adapter = owned;
                }
                var desc = adapter.Description;
                // The description is a fixed-length buffer padded with NULs, so the trailing NULs
                // are trimmed. Dedicated memory is shown in MiB; for example, 8589934592 bytes
                // logs as 8192MB.
                Log.Video.Info($"D3D11 device created: {desc.Description.TrimEnd('\0')} VendorId=0x{desc.VendorId:X4} DeviceId=0x{desc.DeviceId:X4} VRAM={(long)desc.DedicatedVideoMemory / 1024 / 1024}MB LUID=0x{desc.Luid:X16}");
            }
            catch (Exception ex)
            {
                Log.Video.Warn($"Could not read adapter description: {ex.Message}");
            }
            finally
            {
                owned?.Dispose();
            }
        }

        private void InitializePools()
        {
            StagingTexture2DPool = new RefObjectPool<SharpDX.Direct3D11.Texture2D, Texture2DDescription>(
                desc =>
                {
                    var tex = new SharpDX.Direct3D11.Texture2D(Device, desc);
                    tex.DebugName = "Pooled Staging Tex";
                    return tex;
                },
                (tex, desc) => Texture2DHelper.Texture2DDescriptionEquals(tex.Description, desc),
                false,
                null);

            StagingBufferPool = new RefObjectPool<Buffer, BufferDescription>(
                desc => new Buffer(Device, desc),
                (buf, desc) => buf.Description.SizeInBytes >= desc.SizeInBytes,
                false,
                null);

            RenderTargetTexture2DPool = new RefObjectPool<SharpDX.Direct3D11.Texture2D, Texture2DDescription>(
                desc =>
                {
                    var tex = new SharpDX.Direct3D11.Texture2D(Device, desc);
                    tex.DebugName = "Pooled RT Tex";
                    return tex;
                },
                (tex, desc) => Texture2DHelper.Texture2DDescriptionEquals(tex.Description, desc),
                false,
                null);
        }

        /// <summary>
        /// Creates a D3D12 buffer placed in its own shared default heap.
        /// Returns the resource together with its heap; null if D3D12 is not available.
        /// </summary>
        public (Resource resource, Heap heap)? CreateD3D12Buffer(long sizeInBytes, bool allowUnorderedAccess = true)
        {
            if (_device12 == null)
                return null;

            var desc = ResourceDescription.Buffer(
                sizeInBytes,
                allowUnorderedAccess ? ResourceFlags.AllowUnorderedAccess : ResourceFlags.None,
                alignment: 0);

            // Each resource gets its own heap sized from the runtime's allocation info, placed at
            // offset 0. The heap is shared so it can be opened from elsewhere.
            var allocInfo = _device12.GetResourceAllocationInfo(0, desc);
            var heap = _device12.CreateHeap(new HeapDescription
            {
                Alignment = allocInfo.Alignment,
                Flags = HeapFlags.Shared,
                Properties = new HeapProperties(HeapType.Default, 1, 1),
                SizeInBytes = allocInfo.SizeInBytes
            });

            try
            {
                return (_device12.CreatePlacedResource(
                    heap, 0, desc, ResourceStates.Common, null), heap);
            }
            catch
            {
                // If placement fails, the new heap would otherwise leak, so it is released before
                // rethrowing.
                heap.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Creates a D3D12 buffer and a D3D12 2D texture placed at offset 0 of one shared
        /// heap, so both resources alias the same memory, and wraps the texture for D3D11
        /// via D3D11on12. Callers must issue aliasing barriers when switching between the
        /// buffer and the texture view of the memory.
        /// Returns null if D3D12 or D3D11on12 is not available.
        /// </summary>
        public (Resource bufferResource, Resource textureResource, SharpDX.Direct3D11.Texture2D wrapped, Heap heap)?
            CreateAliasedBufferAndTexture(long bufferSizeInBytes, int textureWidth, int textureHeight, Format textureFormat)
        {
            Log.Video.Trace($"CreateAliasedBufferAndTexture: bufferSize={bufferSizeInBytes}, texWidth={textureWidth}, texHeight={textureHeight}, format={textureFormat}");

            if (_device12 == null || _device11On12 == null)
            {
                Log.Video.Trace("CreateAliasedBufferAndTexture: D3D12 not available");
                return null;
            }

            var bufferDesc = ResourceDescription.Buffer(
                bufferSizeInBytes,
                ResourceFlags.AllowUnorderedAccess,
                alignment: 0);

            var textureDesc = new ResourceDescription
            {
                Dimension = ResourceDimension.Texture2D,
                Alignment = 0,
                Width = textureWidth,
                Height = textureHeight,
                DepthOrArraySize = 1,
                MipLevels = 1,
                Format = textureFormat,
                SampleDescription = new SampleDescription(1, 0),
                Layout = TextureLayout.RowMajor,
                Flags = ResourceFlags.AllowUnorderedAccess | ResourceFlags.AllowCrossAdapter,
            };

            // Query what the runtime needs for each resource independently; the shared
            // heap takes the larger size and the larger alignment of the two.
            var bufferAllocInfo = _device12.GetResourceAllocationInfo(0, bufferDesc);
            Log.Video.Trace($"CreateAliasedBufferAndTexture: bufferAllocInfo: Size={bufferAllocInfo.SizeInBytes}, Align={bufferAllocInfo.Alignment}");
            var textureAllocInfo = _device12.GetResourceAllocationInfo(0, textureDesc);
            Log.Video.Trace($"CreateAliasedBufferAndTexture: textureAllocInfo: Size={textureAllocInfo.SizeInBytes}, Align={textureAllocInfo.Alignment}");

            // If RowMajor texture is not supported, try with standard texture layout
            if (textureAllocInfo.SizeInBytes == 0 || textureAllocInfo.SizeInBytes == (long)-1)
            {
                Log.Video.Trace("CreateAliasedBufferAndTexture: RowMajor texture not supported, trying standard layout");
                textureDesc.Layout = TextureLayout.Unknown; // Let driver choose
                textureDesc.Flags = ResourceFlags.AllowRenderTarget | ResourceFlags.AllowUnorderedAccess;
                textureAllocInfo = _device12.GetResourceAllocationInfo(0, textureDesc);
                Log.Video.Trace($"CreateAliasedBufferAndTexture: standard textureAllocInfo: Size={textureAllocInfo.SizeInBytes}, Align={textureAllocInfo.Alignment}");
            }

            // Both resources sit at offset 0, so the heap must fit the larger one with the
            // stricter alignment. For example, a buffer of 65536 bytes at 64 KiB alignment and a
            // texture of 131072 bytes at 64 KiB alignment give a heap of 131072 bytes at 64 KiB
            // alignment.
            long heapSize = Math.Max(bufferAllocInfo.SizeInBytes, textureAllocInfo.SizeInBytes);
            long heapAlignment = Math.Max(bufferAllocInfo.Alignment, textureAllocInfo.Alignment);

            Log.Video.Trace($"CreateAliasedBufferAndTexture: heapSize={heapSize}, heapAlignment={heapAlignment}");

            Log.Video.Trace("CreateAliasedBufferAndTexture: Creating heap...");
            var heap = _device12.CreateHeap(new HeapDescription
            {
                Alignment = heapAlignment,
                Flags = textureDesc.Layout == TextureLayout.RowMajor ? HeapFlags.Shared | HeapFlags.SharedCrossAdapter : HeapFlags.Shared,
                Properties = new HeapProperties(HeapType.Default, 1, 1),
                SizeInBytes = heapSize,
            });
            Log.Video.Trace("CreateAliasedBufferAndTexture: Heap created");

            Resource? bufferRes = null;
            Resource? textureRes = null;
            SharpDX.Direct3D11.Texture2D? wrapped = null;
            try
            {
                Log.Video.Trace("CreateAliasedBufferAndTexture: Creating buffer...");
                if (textureDesc.Layout == TextureLayout.RowMajor)
                    bufferDesc.Flags |= ResourceFlags.AllowCrossAdapter;
                // Buffer and texture are placed at the same offset on purpose, and the runtime
                // lets them overlap, so every write through one changes the other.
                bufferRes = _device12.CreatePlacedResource(
                    heap, 0, bufferDesc, ResourceStates.Common, null);
                Log.Video.Trace("CreateAliasedBufferAndTexture: Buffer created");

                Log.Video.Trace("CreateAliasedBufferAndTexture: Creating texture...");
                textureRes = _device12.CreatePlacedResource(
                    heap, 0, textureDesc, ResourceStates.Common, null);
                Log.Video.Trace("CreateAliasedBufferAndTexture: Texture created");

                Log.Video.Trace("CreateAliasedBufferAndTexture: Wrapping texture...");
                var wrappedFlags = new D3D11ResourceFlags
                {
                    BindFlags = (int)(BindFlags.RenderTarget | BindFlags.UnorderedAccess | BindFlags.ShaderResource),
                };
                _device11On12.CreateWrappedResource(textureRes, wrappedFlags,
                    (int)ResourceStates.Common, (int)ResourceStates.Common,
                    typeof(SharpDX.Direct3D11.Texture2D).GUID, out SharpDX.Direct3D11.Resource wrappedResource);
                Log.Video.Trace("CreateAliasedBufferAndTexture: Wrapped resource created");

                // Only the Texture2D interface is handed out. The base wrapped reference is
                // released so it does not add to the count.
                wrapped = wrappedResource.QueryInterface<SharpDX.Direct3D11.Texture2D>();
                wrappedResource.Dispose();
                Log.Video.Trace("CreateAliasedBufferAndTexture: Success!");
                return (bufferRes, textureRes, wrapped, heap);
            }
            catch
            {
                wrapped?.Dispose();
                textureRes?.Dispose();
                bufferRes?.Dispose();
                heap.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Creates a D3D12 render target texture with D3D11on12 interop.
        /// Returns the D3D12 resource, D3D11 texture, and heap.
        /// </summary>
        /// <param name="width">Texture width in pixels.</param>
        /// <param name="height">Texture height in pixels.</param>
        /// <param name="format">Texture format (e.g., B8G8R8A8_UNorm for RGBA output).</param>
        /// <param name="requireUnorderedAccess">True if the texture will be used as a UAV (for compute).</param>
        public (Resource d3d12Resource, SharpDX.Direct3D11.Texture2D d3d11Texture, Heap heap)?
            CreateD3D12RenderTargetTexture(int width, int height, Format format, bool requireUnorderedAccess = false)
        {
            if (_device12 == null || _device11On12 == null)
                return null;

            // Build resource flags - add UAV if required for compute operations
            var resourceFlags = ResourceFlags.AllowRenderTarget;
            // The D3D12 flag and the D3D11 UAV bind flag below must both follow
            // requireUnorderedAccess. A UAV bind on a resource without AllowUnorderedAccess would
            // fail to wrap.
            if (requireUnorderedAccess)
                resourceFlags |= ResourceFlags.AllowUnorderedAccess;

            // Create D3D12 texture resource
            var desc = new ResourceDescription
            {
                Dimension = ResourceDimension.Texture2D,
                Alignment = 0,
                Width = width,
                Height = height,
                DepthOrArraySize = 1,
                MipLevels = 1,
                Format = format,
                SampleDescription = new SampleDescription(1, 0),
                Layout = TextureLayout.Unknown, // Adapter optimal layout
                Flags = resourceFlags
            };

            var allocInfo = _device12.GetResourceAllocationInfo(0, desc);
            var heap = _device12.CreateHeap(new HeapDescription
            {
                Alignment = allocInfo.Alignment,
                Flags = HeapFlags.Shared,
                Properties = new HeapProperties(HeapType.Default, 1, 1),
                SizeInBytes = allocInfo.SizeInBytes
            });

            Resource? d3d12Resource = null;
            SharpDX.Direct3D11.Texture2D? d3d11Texture = null;

            try
            {
                d3d12Resource = _device12.CreatePlacedResource(
                    heap,
                    0,
                    desc,
                    ResourceStates.Common,
                    null
                );

                // Create D3D11 side via D3D11on12: render target and shader resource,
                // plus unordered access when requested
                var bindFlags = BindFlags.RenderTarget | BindFlags.ShaderResource;
                if (requireUnorderedAccess)
                    bindFlags |= BindFlags.UnorderedAccess;

                var d3d11Flags = new D3D11ResourceFlags
                {
                    BindFlags = (int)bindFlags
                };

                _device11On12.CreateWrappedResource(
                    d3d12Resource,
                    d3d11Flags,
                    (int)ResourceStates.Common,
                    (int)ResourceStates.Common,
                    typeof(SharpDX.Direct3D11.Texture2D).GUID,
                    out SharpDX.Direct3D11.Resource wrappedResource
                );

                // Query the wrapped resource as a Texture2D
                d3d11Texture = wrappedResource.QueryInterface<SharpDX.Direct3D11.Texture2D>();
                wrappedResource.Dispose();

                return (d3d12Resource, d3d11Texture, heap);
            }
            catch
            {
                d3d11Texture?.Dispose();
                d3d12Resource?.Dispose();
                heap.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Wrapping a D3D12 buffer as a D3D11 buffer is not supported; always returns null.
        /// </summary>
        /// <param name="d3d12Resource">The D3D12 resource (buffer) to wrap.</param>
        /// <param name="inState">Resource state on entry.</param>
        /// <param name="outState">Resource state on exit.</param>
        public Buffer? WrapD3D12BufferAsD3D11(Resource d3d12Resource, ResourceStates inState = ResourceStates.Common, ResourceStates outState = ResourceStates.Common)
        {
            // All parameters are ignored.
            return null;
        }

        /// <summary>
        /// Signals the immediate context to begin use of D3D12 resources.
        /// Call this before issuing D3D11 commands that access wrapped D3D12 resources.
        /// </summary>
        public void AcquireWrappedResources(params SharpDX.Direct3D11.Resource[] resources)
        {
            // On a device with no D3D11on12 this does nothing, so calls on plain D3D11 instances
            // are harmless.
            _device11On12?.AcquireWrappedResources(resources, resources.Length);
        }

        /// <summary>
        /// Signals the immediate context to release D3D12 resources and flushes it.
        /// Call this after D3D11 commands are complete and before D3D12 can access.
        /// </summary>
        public void ReleaseWrappedResources(params SharpDX.Direct3D11.Resource[] resources)
        {
            _device11On12?.ReleaseWrappedResources(resources, resources.Length);
            // The flush submits the release to the queue, so later D3D12 work on it is ordered
            // after the D3D11 commands.
            Device.ImmediateContext.Flush();
        }

        /// <summary>
        /// Creates a committed D3D12 buffer resource.
        /// Unlike CreateD3D12Buffer which uses a placed resource in a heap, this creates a committed resource.
        /// </summary>
        public Resource? CreateCommittedD3D12Buffer(long sizeInBytes)
        {
            if (_device12 == null)
                return null;

            var desc = ResourceDescription.Buffer(
                sizeInBytes,
                ResourceFlags.AllowUnorderedAccess,
                alignment: 0);

            var heapProps = new HeapProperties(HeapType.Default, 1, 1);

            return _device12.CreateCommittedResource(
                heapProps,
                HeapFlags.None,
                desc,
                ResourceStates.Common,
                null);
        }

        /// <summary>
        /// Executes a D3D12 command list on the direct queue.
        /// </summary>
        public void ExecuteOnDirectQueue(GraphicsCommandList commandList)
        {
            if (_commandQueue == null)
                throw new InvalidOperationException("D3D12 direct queue is not available on this device.");

            _commandQueue.ExecuteCommandList(commandList);
        }

        /// <summary>
        /// Signals the compute (D3D12 COMPUTE-queue) fence and returns the signalled value.
        /// This fences compute-queue work only, not the D3D11 context.
        /// </summary>
        public long SignalComputeFence()
        {
            if (_computeQueue == null || _computeFence == null)
                throw new InvalidOperationException("Async compute is not supported on this device.");

            // Interlocked increment gives each caller a distinct, rising value starting at 1. This
            // matters because a fence value must only grow.
            long fenceValue = System.Threading.Interlocked.Increment(ref _computeFenceValue);
            _computeQueue.Signal(_computeFence, fenceValue);
            return fenceValue;
        }

        /// <summary>
        /// Waits on the CPU for the compute fence to reach the specified value.
        /// </summary>
        public void WaitForComputeFence(long fenceValue)
        {
            if (_computeFence == null || _computeFenceEvent == null)
                throw new InvalidOperationException("Async compute is not supported on this device.");

            // The event is armed only when the value is still pending. Waiting on a value that is
            // already complete would otherwise block forever, since the event is never set.
            if (_computeFence.CompletedValue < fenceValue)
            {
                _computeFence.SetEventOnCompletion(fenceValue, _computeFenceEvent.SafeWaitHandle.DangerousGetHandle());
                _computeFenceEvent.WaitOne();
            }
        }

        /// <summary>
        /// Non-blocking check: has the compute fence reached (or passed) the specified value?
        /// </summary>
        public bool IsComputeFenceComplete(long fenceValue)
        {
            // Without a compute fence there is no pending work to track, so any value reads as
            // complete.
            if (_computeFence == null) return true; // No fence = already complete
            return _computeFence.CompletedValue >= fenceValue;
        }

        /// <summary>
        /// Flushes the D3D11 immediate context, then signals the direct-queue fence
        /// and returns the signalled value.
        /// </summary>
        public long SignalDirectFence()
        {
            if (_commandQueue == null || _directFence == null)
                throw new InvalidOperationException("D3D12 direct queue is not available on this device.");

            // Flushing first submits the queued D3D11on12 work to the direct queue, so the signal
            // lands after it.
            Device.ImmediateContext.Flush();
            long fenceValue = System.Threading.Interlocked.Increment(ref _directFenceValue);
            _commandQueue.Signal(_directFence, fenceValue);
            return fenceValue;
        }

        /// <summary>
        /// Waits on the CPU for the direct fence to reach the specified value.
        /// </summary>
        public void WaitForDirectFence(long fenceValue)
        {
            if (_directFence == null || _directFenceEvent == null)
                throw new InvalidOperationException("D3D12 direct queue is not available on this device.");

            if (_directFence.CompletedValue < fenceValue)
            {
                _directFence.SetEventOnCompletion(fenceValue, _directFenceEvent.SafeWaitHandle.DangerousGetHandle());
                _directFenceEvent.WaitOne();
            }
        }

        /// <summary>
        /// Non-blocking check: has the direct fence reached (or passed) the specified value?
        /// </summary>
        public bool IsDirectFenceComplete(long fenceValue)
        {
            if (_directFence == null) return true;
            return _directFence.CompletedValue >= fenceValue;
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            try
            {
                // Device state is cleared and flushed before the pools are released, so the
                // context does not keep pooled resources bound while they are freed.
                ImmediateContextLock.ClearStateAndFlush(Device);
            }
            catch (ObjectDisposedException) { /* teardown race — nothing to clear/flush */ }
            catch (NullReferenceException)  { /* teardown race — nothing to clear/flush */ }

            StagingTexture2DPool.Dispose();
            StagingBufferPool.Dispose();
            RenderTargetTexture2DPool.Dispose();

            if (!_ownsDevice)
                _device11On12?.Dispose();

            if (_ownsDevice)
            {
                // The D3D11 objects are released before the D3D12 queue and device they sit on.
                // The fences and queues follow, then the adapter, and the factory last.
                _device11On12?.Dispose();
                Device.Dispose();

                // Clean up fence resources
                _directFenceEvent?.Dispose();
                _directFence?.Dispose();
                _computeFenceEvent?.Dispose();
                _computeFence?.Dispose();
                _computeQueue?.Dispose();

                // Only dispose D3D12 objects this instance owns; a shared D3D12
                // device stays with its owner.
                if (_ownsCommandQueue)
                    _commandQueue?.Dispose();
                if (_ownsDevice12)
                    _device12?.Dispose();

                // _ownsAdapter is true only for adapters fetched from the factory here, or adopted
                // through adoptAdapter.
                if (_ownsAdapter)
                    _adapter?.Dispose();
                _factory?.Dispose();
            }

            _isDisposed = true;
        }
    }
}
