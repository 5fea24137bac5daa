using MotionCatalyst.Settings.Program;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// VM that represents sound item
    /// </summary>
    public interface ISoundItemVM
    {
        /// <summary>
        /// Get the sound type
        /// </summary>
        SoundType SoundType { get; }

        /// <summary>
        /// Get the sound name
        /// </summary>
        string SoundName { get; }

        /// <summary>
        /// Play/Pause audio command
        /// </summary>
        ICommand PlayAudioCommand { get; }
    }
}
