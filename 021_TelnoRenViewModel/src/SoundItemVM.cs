using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;

namespace TelnoRen.ViewModel;

/// <summary>
///     Sound item suitable for inclusion List Box
/// </summary>
public sealed class SoundItemVM : ISoundItemVM
{
    #region Private Instance Variables

    private readonly ISoundPlayerService _soundPlayerService;

    private ICommand _playAudioCommand;

    #endregion Private Instance Variables

    #region Constructors

    /// <summary>
    ///     Standard constructor
    /// </summary>
    /// <param name="type">Type of sound this is</param>
    /// <param name="soundName">Friendly sound name</param>
    /// <param name="soundPlayerService">Sound player service</param>
    public SoundItemVM(SoundType type, string soundName, ISoundPlayerService soundPlayerService)
    {
        _soundPlayerService = soundPlayerService;

        SoundName = soundName;
        SoundType = type;
    }

    #endregion Constructors

    #region ISoundItemVM Implementation

    /// <summary>
    ///     Type of sound this is
    /// </summary>
    public SoundType SoundType { get; }

    /// <summary>
    ///     Friendly sound name
    /// </summary>
    public string SoundName { get; }

    /// <summary>
    ///     Returns the friendly sound name
    /// </summary>
    public override string ToString()
    {
        return SoundName;
    }

    /// <summary>
    /// Play the sample audio
    /// </summary>
    public ICommand PlayAudioCommand => _playAudioCommand ??= ReactiveCommand.Create(PlaySampleSound);

    #endregion ISoundItemVM Implementation

    #region Helper Methods

    private void PlaySampleSound()
    {
        // Only "Standard" and "Soft bell" are matched by name; any other name, including null,
        // falls through to the default pair of start and stop sounds.
        switch (SoundName)
        {
            case "Standard":
                PlaySoundFromType(SoundType.CaptureCountdownTimer, SoundType.CaptureCountdownTimerDone);
                break;

            case "Soft bell":
                PlaySoundFromType(SoundType.CaptureCountdownTimerBell, SoundType.CaptureCountdownTimerBellDone);
                break;

            default:
                PlaySoundFromType(SoundType.CaptureCountdownTimerXylo, SoundType.CaptureCountdownTimerXyloDone);
                break;
        }
    }

    private void PlaySoundFromType(SoundType start, SoundType stop)
    {
        // The task and token source are static, so a preview started from any sound item cancels
        // one still running from any other item before the new one begins.
        if (_playAudioTask is { IsCompleted: false })
        {
            //cancel the current task and create a new one
            _cancelTokenSrc.Cancel();
            _cancelTokenSrc.Dispose();
            _cancelTokenSrc = new CancellationTokenSource();
        }

        // Runs off the calling thread so the command returns at once; the sequence is two start
        // sounds one second apart, then one stop sound, about two seconds in all.
        _playAudioTask = Task.Run(async () =>
        {
            try
            {
                // Loop twice
                for (var i = 1; i < 3; i++)
                {
                    // Checked before each start sound so a cancelled preview stops without playing
                    // again, not only while waiting in the delay.
                    if (_cancelTokenSrc.IsCancellationRequested)
                    {
                        return;
                    }

                    // Play the "start" type sound
                    _soundPlayerService.PlaySampleSound(start, _cancelTokenSrc.Token);

                    // delay 1 second
                    await Task.Delay(TimeSpan.FromSeconds(1), _cancelTokenSrc.Token);
                }

                _soundPlayerService.PlaySampleSound(stop, _cancelTokenSrc.Token);
            }
            catch (Exception ex)
            {
                // Cancellation during the delay lands here as an exception too, so a replaced
                // preview logs a warning rather than failing the task.
                Log.VM.Warn(ex, "Failed to play sample sound");
            }
        });
    }

    #endregion Helper Methods

    #region Statics

    /// <summary>
    /// Shared by every sound item so that only one preview sequence plays at a time across the
    /// whole list.
    /// </summary>
    private static Task _playAudioTask;
    private static CancellationTokenSource _cancelTokenSrc = new();

    #endregion //Statics

}
