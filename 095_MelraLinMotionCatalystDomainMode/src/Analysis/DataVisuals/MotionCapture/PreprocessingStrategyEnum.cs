namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture
{
    /// <summary>
    /// Specifies the preprocessing strategy used when feeding video frames
    /// into the YOLOX motion capture pipeline. The two strategies have
    /// opposite memory/speed tradeoffs, which is why each is preferred
    /// for different captured video resolutions.
    /// </summary>
    public enum PreprocessingStrategyEnum
    {
        /// <summary>
        /// Automatically selects <see cref="CpuCopy"/> or <see cref="ZeroCopy"/>
        /// from the recorded video resolution at the start of each processing
        /// run. SD and HD-720 default to <see cref="CpuCopy"/>; HD-1080 and
        /// larger default to <see cref="ZeroCopy"/>.
        /// </summary>
        Auto = 0,

        /// <summary>
        /// Copies each BGRA video frame to GPU and runs a BGRA-to-RGB float
        /// conversion kernel there. Lower GPU VRAM footprint (the RGB buffer
        /// lives in CPU pinned memory and is streamed to GPU on demand), at
        /// the cost of a CPU-side per-pixel RGB pack loop. Best for lower-
        /// resolution video (SD, HD-720) where the conversion cost is small
        /// relative to the kernel launch overhead.
        /// </summary>
        CpuCopy = 1,

        /// <summary>
        /// Registers the system-memory BGRA frame buffer with CUDA, allocates
        /// a single GPU-resident staging tensor sized to the input model,
        /// and runs a resize-and-normalize kernel that reads directly from
        /// the BGRA buffer and writes into the staging tensor. Skips the
        /// CPU-side RGB pack loop and avoids dynamic GPU memory growth from
        /// per-run allocations, at the cost of holding the staging tensor
        /// permanently in GPU VRAM. Best for higher-resolution video
        /// (HD-1080 and 4K) where the per-pixel pack loop becomes the
        /// dominant cost and CPU-side allocation buildup across a per-process
        /// IOBinding can hit out-of-memory older GPUs.
        /// </summary>
        ZeroCopy = 2,
    }
}
