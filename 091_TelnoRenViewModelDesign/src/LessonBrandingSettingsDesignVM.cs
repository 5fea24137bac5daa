/*
 * Design-time lesson branding view model whose constructor sets a sample name and three contact
 * texts. The image, both commands and the file-picker event are never assigned or raised, so they
 * stay null. CanRemoveImage keeps its default of false.
 */
using System;
using System.IO;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    public class LessonBrandingSettingsDesignVM : ILessonBrandingSettingsVM
    {
        public LessonBrandingSettingsDesignVM()
        {
            Name = "Test Name a";
            ContactInformation = "www.testwebsite.com";
            ContactInformation2 = "test@testemail.com";
            ContactInformation3 = "+47 123 12 123";
        }

        public event Func<FileInfo> ShowImageFilePicker;
        public ICommand SelectImageCommand { get; private set; }

        #region Public Properties

        public string Name { get; set; }

        public string ContactInformation { get; set; }

        public string ContactInformation2 { get; set; }

        public string ContactInformation3 { get; set; }

        public System.Windows.Media.Imaging.BitmapImage Image { get; private set; }

        public ICommand RemoveImageCommand { get; private set; }

        public bool CanRemoveImage { get; set; }

        #endregion
    }
}
