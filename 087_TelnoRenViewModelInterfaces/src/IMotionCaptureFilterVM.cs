namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Filter on whether an item has motion capture. The filter applies only while Active is true.
    /// </summary>
    public interface IMotionCaptureFilterVM
    {
        /// <summary>
        /// Is this filter active?
        /// </summary>
        bool Active { get; set; }

        /// <summary>
        /// Is has motion capture checked?
        /// </summary>
        bool IsHasMotionCaptureChecked { get; set; }
    }
}
