using MelraLin.DomainModel.Core;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Filter on a take's rating. The filter applies only while Active is true.
    /// </summary>
    public interface IRatingFilterVM
    {
        /// <summary>
        /// Is this filter active?
        /// </summary>
        bool Active { get; set; }

        /// <summary>
        /// Rating
        /// </summary>
        RatingEnum Rating { get; set; }
    }
}
