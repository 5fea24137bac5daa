/*
 * Lesson branding settings: an editable name and three contact lines, plus an image with select
 * and remove commands. A ShowImageFilePicker event asks a handler for a file.
 */
using System;
using System.IO;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MelraLin.Utils.Serializable;

namespace TelnoRen.ViewModel.Interfaces.Settings.LessonSharing;

public interface ILessonBrandingSettingsVM
{
    ICommand SelectImageCommand { get; }
    
    string Name { get; set; }

    string ContactInformation { get; set; }

    string ContactInformation2 { get; set; }

    string ContactInformation3 { get; set; }

    BitmapImage Image { get; }

    ICommand RemoveImageCommand { get; }
    bool CanRemoveImage { get; }
    /// <summary>
    /// A Func-typed event: raising it returns the FileInfo from the handler, and if several
    /// handlers are attached only the last one's return value is seen.
    /// </summary>
    event Func<FileInfo> ShowImageFilePicker;
}
