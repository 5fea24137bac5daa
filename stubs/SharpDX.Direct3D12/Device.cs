// Stand-in for SharpDX.Direct3D12 (Direct3D 12 binding over d3d12.dll): there is no Direct3D 12 runtime here, so creating a
// device fails the way it fails on a machine without a Direct3D 12 adapter, and callers take their Direct3D 11 path.
using System;
using SharpDX.DXGI;

namespace SharpDX.Direct3D12
{
    public class Device : ComObject
    {
        /// <summary>
        /// Wrapping a native pointer succeeds, but every member declared on this class then throws.
        /// </summary>
        public Device(IntPtr nativePtr) : base(nativePtr)
        {
        }

        public Device(ComObject adapter, SharpDX.Direct3D.FeatureLevel minimumFeatureLevel)
        {
            throw new SharpDXException(ResultCode.Unsupported, "No Direct3D 12 device is available.");
        }

        public int GetDescriptorHandleIncrementSize(DescriptorHeapType descriptorHeapType) => throw NoDevice();
        public CommandQueue CreateCommandQueue(CommandQueueDescription description) => throw NoDevice();
        public CommandAllocator CreateCommandAllocator(CommandListType type) => throw NoDevice();
        public GraphicsCommandList CreateCommandList(int nodeMask, CommandListType type, CommandAllocator commandAllocator, PipelineState initialState) => throw NoDevice();
        public Fence CreateFence(long initialValue, FenceFlags flags) => throw NoDevice();
        public Heap CreateHeap(HeapDescription description) => throw NoDevice();
        public ResourceAllocationInformation GetResourceAllocationInfo(int visibleMask, params ResourceDescription[] resourceDescriptions) => throw NoDevice();
        public Resource CreatePlacedResource(Heap heap, long heapOffset, ResourceDescription description, ResourceStates initialState, ClearValue? optimizedClearValue = null) => throw NoDevice();
        public Resource CreateCommittedResource(HeapProperties heapProperties, HeapFlags heapFlags, ResourceDescription description, ResourceStates initialResourceState, ClearValue? optimizedClearValue = null) => throw NoDevice();
        public DescriptorHeap CreateDescriptorHeap(DescriptorHeapDescription descriptorHeapDesc) => throw NoDevice();
        public RootSignature CreateRootSignature(SharpDX.Direct3D.Blob rootSignature) => throw NoDevice();
        public PipelineState CreateComputePipelineState(ComputePipelineStateDescription description) => throw NoDevice();
        public void CreateShaderResourceView(Resource resource, ShaderResourceViewDescription? description, CpuDescriptorHandle destDescriptor) => throw NoDevice();
        public void CreateUnorderedAccessView(Resource resource, Resource counterResource, UnorderedAccessViewDescription? description, CpuDescriptorHandle destDescriptor) => throw NoDevice();

        /// <summary>
        /// Builds the exception instead of throwing it, so callers write throw NoDevice(). Every
        /// failure is then a SharpDXException with ResultCode.Unsupported and the same message as
        /// the adapter constructor.
        /// </summary>
        internal static Exception NoDevice() => new SharpDXException(ResultCode.Unsupported, "No Direct3D 12 device is available.");
    }

    public class DeviceChild : ComObject
    {
        public DeviceChild(IntPtr nativePtr) : base(nativePtr)
        {
        }
    }

    public class Pageable : DeviceChild
    {
        public Pageable(IntPtr nativePtr) : base(nativePtr)
        {
        }
    }

    public class CommandQueue : Pageable
    {
        public CommandQueue(IntPtr nativePtr) : base(nativePtr)
        {
        }

        public void ExecuteCommandList(CommandList commandList) => throw Device.NoDevice();

        /// <summary>Sets the fence to the value once the work queued before it is done (here at once: the queue runs nothing).</summary>
        public void Signal(Fence fence, long value) => fence.SetCompleted(value);
        public void Wait(Fence fence, long value) => throw Device.NoDevice();
    }

    public class CommandAllocator : Pageable
    {
        public CommandAllocator(IntPtr nativePtr) : base(nativePtr)
        {
        }

        /// <summary>
        /// Does nothing and does not throw, unlike most members here; Direct3D 12 reclaims the
        /// allocator's command memory on reset.
        /// </summary>
        public void Reset()
        {
        }
    }

    public class CommandList : DeviceChild
    {
        public CommandList(IntPtr nativePtr) : base(nativePtr)
        {
        }
    }

    public class GraphicsCommandList : CommandList
    {
        public GraphicsCommandList(IntPtr nativePtr) : base(nativePtr)
        {
        }

        public PipelineState PipelineState { set => throw Device.NoDevice(); }

        public void Close() => throw Device.NoDevice();
        public void Reset(CommandAllocator allocator, PipelineState initialState) => throw Device.NoDevice();
        public void SetComputeRootSignature(RootSignature rootSignature) => throw Device.NoDevice();
        public void SetDescriptorHeaps(int numDescriptorHeaps, DescriptorHeap[] descriptorHeaps) => throw Device.NoDevice();
        public void SetComputeRootConstantBufferView(int rootParameterIndex, long bufferLocation) => throw Device.NoDevice();
        public void SetComputeRootDescriptorTable(int rootParameterIndex, GpuDescriptorHandle baseDescriptor) => throw Device.NoDevice();
        public void Dispatch(int threadGroupCountX, int threadGroupCountY, int threadGroupCountZ) => throw Device.NoDevice();
        public void ResourceBarrier(params ResourceBarrier[] barriers) => throw Device.NoDevice();
        public void ResourceBarrierTransition(Resource resource, ResourceStates stateBefore, ResourceStates stateAfter) => throw Device.NoDevice();
        public void ResourceBarrierAliasing(Resource resourceBefore, Resource resourceAfter) => throw Device.NoDevice();
        public void CopyResource(Resource dstResource, Resource srcResource) => throw Device.NoDevice();
        public void CopyBufferRegion(Resource dstBuffer, long dstOffset, Resource srcBuffer, long srcOffset, long numBytes) => throw Device.NoDevice();
    }

    public class Fence : Pageable
    {
        private long _completedValue;

        public Fence(IntPtr nativePtr) : base(nativePtr)
        {
        }

        /// <summary>
        /// Starts at zero and changes only through CommandQueue.Signal.
        /// </summary>
        public long CompletedValue => System.Threading.Interlocked.Read(ref _completedValue);

        /// <summary>
        /// hEvent is never set here; Direct3D 12 sets the event once the fence reaches value.
        /// </summary>
        public void SetEventOnCompletion(long value, IntPtr hEvent)
        {
            // Nothing runs on this queue: every signalled value is reached at once.
        }

        internal void SetCompleted(long value) => System.Threading.Interlocked.Exchange(ref _completedValue, value);
    }

    public class Heap : Pageable
    {
        public Heap(IntPtr nativePtr) : base(nativePtr)
        {
        }
    }

    public class Resource : Pageable
    {
        public Resource(IntPtr nativePtr) : base(nativePtr)
        {
        }

        public ResourceDescription Description => throw Device.NoDevice();
        public long GPUVirtualAddress => throw Device.NoDevice();
        public IntPtr Map(int subresource) => throw Device.NoDevice();
        public void Unmap(int subresource) => throw Device.NoDevice();
    }

    public class RootSignature : DeviceChild
    {
        public RootSignature(IntPtr nativePtr) : base(nativePtr)
        {
        }
    }

    public class PipelineState : Pageable
    {
        public PipelineState(IntPtr nativePtr) : base(nativePtr)
        {
        }
    }

    public class DescriptorHeap : Pageable
    {
        public DescriptorHeap(IntPtr nativePtr) : base(nativePtr)
        {
        }

        public CpuDescriptorHandle CPUDescriptorHandleForHeapStart => throw Device.NoDevice();
        public GpuDescriptorHandle GPUDescriptorHandleForHeapStart => throw Device.NoDevice();
    }
}
