using TelnoRen.Model.Interfaces;

namespace TelnoRen.Logic.Interfaces
{
    /// <summary>
    /// A step run on a take after it is opened and before it is shown (WorkModel runs its
    /// pre-processors in registration order), e.g. force plate calibration or sync. Here, beside
    /// ITake, so that both the processors (102) and the model that runs them can see it.
    /// </summary>
    public interface ITakeProcessor
    {
        /// <summary>
        /// Processes the take in place.
        /// </summary>
        void Process(ITake take);
    }
}
