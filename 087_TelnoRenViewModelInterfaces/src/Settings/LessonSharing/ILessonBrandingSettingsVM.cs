/*
 * Declares the lesson branding settings: a name, three contact lines, and an image with select and
 * remove commands plus a CanRemoveImage flag. ShowImageFilePicker is a Func event, so the chosen
 * FileInfo comes back as the handler's return value; with several subscribers only the last
 * handler's result is returned.
 */
using System;
using System.IO;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace TelnoRen.ViewModel.Interfaces.Settings.LessonSharing;

public interface ILessonBrandingSettingsVM
{
    event Func<FileInfo> ShowImageFilePicker;
    ICommand SelectImageCommand { get; }

    string Name { get; set; }
    string ContactInformation { get; set; }
    string ContactInformation2 { get; set; }
    string ContactInformation3 { get; set; }
    BitmapImage Image { get; }
    ICommand RemoveImageCommand { get; }
  
    bool CanRemoveImage { get; }
}
