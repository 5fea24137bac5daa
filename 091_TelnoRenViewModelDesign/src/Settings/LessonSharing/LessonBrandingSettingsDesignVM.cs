/*
 * Holds sample branding text for lesson sharing. The image, both commands and the file-picker
 * event are declared but never assigned or raised, so they stay null and CanRemoveImage stays
 * false.
 */
using System;
using System.IO;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Settings.LessonSharing;

namespace TelnoRen.ViewModel.Design.Settings.LessonSharing;

public sealed class LessonBrandingSettingsDesignVM
    : ILessonBrandingSettingsVM
{
    public LessonBrandingSettingsDesignVM()
    {
        Name = "Test Name a";
        ContactInformation = "www.testwebsite.com";
        ContactInformation2 = "test@testemail.com";
        ContactInformation3 = "+47 123 12 123";
    }

    /// <summary>
    /// Nothing in this class invokes the event, so a subscriber returning a FileInfo is never
    /// called from here.
    /// </summary>
    public event Func<FileInfo> ShowImageFilePicker;
    public ICommand SelectImageCommand { get; private set; }
    
    public string Name { get; set; }
    public string ContactInformation { get; set; }
    public string ContactInformation2 { get; set; }
    public string ContactInformation3 { get; set; }
    public System.Windows.Media.Imaging.BitmapImage Image { get; private set; }
    public ICommand RemoveImageCommand { get; private set; }
    public bool CanRemoveImage { get; set; }
}
