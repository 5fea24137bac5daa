using System.Buffers;
using System.Collections.Concurrent;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using Microsoft.Win32;
using SharpDX;
using SharpDX.Direct3D12;

namespace MelraLin.Video.Filtering.DirectX;

/// <summary>
/// Manages async compute command list recording and dispatch with per-allocator fence synchronization.
/// Uses ring buffer pattern with configurable depth.
/// </summary>
public sealed class AsyncComputeDispatcher : IDisposable
{
    private readonly DeviceWithPools _device;
    private readonly CommandAllocator[] _commandAllocators;
    private readonly GraphicsCommandList[] _commandLists;
    private readonly long[] _allocatorFenceValues;
    private int _currentIndex;
    private bool _isDisposed;
    
    /// <summary>
    /// Each slot owns one allocator and command list. Slots are reused in ring order, so at most
    /// bufferCount submissions run at once before recording waits on the GPU.
    /// </summary>
    public AsyncComputeDispatcher(DeviceWithPools device, int bufferCount = 2)
    {
        if (!device.SupportsAsyncCompute)
        {
            throw new InvalidOperationException("Device does not support async compute.");
        }

        if (device.Device12 is null)
        {
            throw new InvalidOperationException("D3D12 device is not available.");
        }

        _device = device;

        _commandAllocators = new CommandAllocator[bufferCount];
        _commandLists = new GraphicsCommandList[bufferCount];
        _allocatorFenceValues = new long[bufferCount];

        for (var i = 0; i < bufferCount; i++)
        {
            _commandAllocators[i] = device.Device12.CreateCommandAllocator(CommandListType.Compute);
            _commandLists[i] = device.Device12.CreateCommandList(0, CommandListType.Compute, _commandAllocators[i], null!);
            // Lists are created open and closed here, so the first Reset in each slot works.
            _commandLists[i].Close();
        }
    }
    
    public long DispatchAndSignal(Action<GraphicsCommandList> recordCommands)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);

        var index = _currentIndex;
        // Advancing before the wait means a failing record still moves the ring on.
        _currentIndex = (_currentIndex + 1) % _commandAllocators.Length;

        var allocator = _commandAllocators[index];
        var commandList = _commandLists[index];

        // Wait for this allocator's previous usage to complete before resetting
        if (_allocatorFenceValues[index] > 0)
        {
            _device.WaitForComputeFence(_allocatorFenceValues[index]);
        }

        allocator.Reset();
        commandList.Reset(allocator, null!);

        recordCommands(commandList);

        commandList.Close();

        _device.ComputeQueue.ExecuteCommandList(commandList);

        // The signal follows the execute on the same queue, so reaching this value means the list
        // has finished.
        var fenceValue = _device.SignalComputeFence();

        // Record the fence value for this allocator so we can wait before resetting
        _allocatorFenceValues[index] = fenceValue;

        return fenceValue;
    }
    
    /// <summary>
    /// Begins recording a command list with proper fence synchronization.
    /// Returns the command list and allocator index for manual submission.
    /// </summary>
    public (GraphicsCommandList CommandList, int AllocatorIndex) BeginRecording()
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);

        var index = _currentIndex;
        _currentIndex = (_currentIndex + 1) % _commandAllocators.Length;

        var allocator = _commandAllocators[index];
        var commandList = _commandLists[index];

        // Wait for this allocator's previous usage to complete before resetting
        if (_allocatorFenceValues[index] > 0)
        {
            _device.WaitForComputeFence(_allocatorFenceValues[index]);
        }

        allocator.Reset();
        commandList.Reset(allocator, null!);

        return (commandList, index);
    }
    
    /// <summary>
    /// Closes, executes, and signals the compute queue for a previously recorded command list.
    /// </summary>
    public long SubmitAndSignal(GraphicsCommandList commandList, int allocatorIndex)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);

        commandList.Close();

        _device.ComputeQueue.ExecuteCommandList(commandList);

        var fenceValue = _device.SignalComputeFence();

        // Record the fence value for this allocator so we can wait before resetting
        _allocatorFenceValues[allocatorIndex] = fenceValue;

        return fenceValue;
    }

    /// <summary>
    /// Waits for every outstanding submission first, since releasing an allocator in flight is not
    /// allowed.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;

        // Wait for all allocators to complete
        for (var index = 0; index < _allocatorFenceValues.Length; index++)
        {
            if (_allocatorFenceValues[index] > 0)
            {
                _device.WaitForComputeFence(_allocatorFenceValues[index]);
            }
        }

        for (var i = 0; i < _commandLists.Length; i++)
        {
            _commandLists[i].Dispose();
            _commandAllocators[i].Dispose();
        }

        _isDisposed = true;
    }
}
