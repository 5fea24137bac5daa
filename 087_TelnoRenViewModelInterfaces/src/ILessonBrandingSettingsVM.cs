/*
 * Contract for lesson branding settings: a name, three contact lines, an optional image with
 * select and remove commands, and a CanRemoveImage flag.
 */
using System;
using System.IO;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace TelnoRen.ViewModel.Interfaces
{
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
        /// A Func event: the view model raises it to get a file from the view, and with several
        /// handlers the result comes from the last one invoked.
        /// </summary>
        event Func<FileInfo> ShowImageFilePicker;
    }
}
