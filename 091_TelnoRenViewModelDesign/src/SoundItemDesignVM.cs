/*
 * Pairs a sound type with a display name for the designer; PlayAudioCommand is null until a caller
 * assigns one.
 */
using System.Windows.Input;
using MotionCatalyst.Settings.Program;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public sealed class SoundItemDesignVM : ISoundItemVM
{
    public SoundItemDesignVM(SoundType type, string soundName)
    {
        SoundType = type;
        SoundName = soundName;
    }

    public SoundType SoundType { get; }
    public string SoundName { get; }
    public ICommand PlayAudioCommand { get; set; }
}
