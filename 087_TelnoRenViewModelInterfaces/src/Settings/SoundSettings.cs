using System.Windows;

namespace TelnoRen.ViewModel.Interfaces.Settings;

/// <summary>
/// Whether the GUI plays its sounds. It is a dependency object of the GUI thread, so writers from other threads go
/// through its Dispatcher and controls can bind UseSounds.
/// </summary>
public sealed class SoundSettings : DependencyObject
{
    public static readonly DependencyProperty UseSoundsProperty = DependencyProperty.Register(
        nameof(UseSounds), typeof(bool), typeof(SoundSettings), new PropertyMetadata(false));

    public bool UseSounds
    {
        get => (bool)GetValue(UseSoundsProperty);
        set => SetValue(UseSoundsProperty, value);
    }
}
