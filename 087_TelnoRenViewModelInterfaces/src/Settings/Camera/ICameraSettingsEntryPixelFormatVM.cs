/*
 * Lets a view pick a camera pixel format from a read-only list. The selection is nullable, so no
 * format may be chosen. The support and availability flags are get-only, and the entry is
 * disposable.
 */
using MelraLin.Video.Core;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera
{
    public interface ICameraSettingsEntryPixelFormatVM : IDisposable
    {
        bool IsSupported { get; }
        
        bool IsAvailable { get; }

        IReadOnlyList<ImagePixelFormatEnum> AvailableFormats { get; }

        ImagePixelFormatEnum? SelectedFormat { get; set; }

        ICommand ResetToDefaultsCommand { get; }
    }
}
