/*
 * Fills the lesson branding animation's data from the lesson settings and loads an optional logo
 * from the application's images directory. The text properties are copied from the settings, and
 * each Has flag treats null, empty or whitespace text as absent. The image is created, and
 * ImageVisible set to true, only when ImageFileName is not null and the combined path names an
 * existing file. Otherwise Image stays null and ImageVisible stays false.
 */
using MotionCatalyst.Settings.Program;
using TelnoRen.Installation.Info;
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace TelnoRen.Model.LessonCapture.Branding.LessonBranding
{
    public sealed class LessonAnimationVM : ILessonAnimationVM
    {
        public LessonAnimationVM(
            LessonSettings lessonSettings,
            IApplicationPaths applicationPaths)
        {
            // The values are copied once, so later changes to lessonSettings are not reflected
            // here.
            Name = lessonSettings.Name;
            ContactInfo = lessonSettings.ContactInformation;
            ContactInfo2 = lessonSettings.ContactInformation2;
            ContactInfo3 = lessonSettings.ContactInformation3;
            if (lessonSettings.ImageFileName != null)
            {
                string filePath = Path.Combine(applicationPaths.ImagesDir.FullName, lessonSettings.ImageFileName);
                if (File.Exists(filePath))
                {
                    Image = new BitmapImage();
                    Image.BeginInit();
                    // IgnoreImageCache bypasses any cached copy for the same URI, so a logo
                    // replaced under the same name is read fresh. With OnLoad, the whole image is
                    // read into memory when it loads, so the file is not held open afterwards.
                    Image.CreateOptions = BitmapCreateOptions.DelayCreation | BitmapCreateOptions.IgnoreImageCache;
                    Image.CacheOption = BitmapCacheOption.OnLoad;
                    Image.UriSource = new Uri(filePath, UriKind.Absolute);
                    Image.EndInit();
                    ImageVisible = true;
                }
            }
        }

        public string Name
        {
            get;
            set;
        }

        public string ContactInfo
        {
            get;
            set;
        }

        public string ContactInfo2
        {
            get;
            set;
        }

        public string ContactInfo3
        {
            get;
            set;
        }

        public bool HasName
        {
            get { return !string.IsNullOrWhiteSpace(Name); }
        }

        public bool HasContactInfo
        {
            get { return !string.IsNullOrWhiteSpace(ContactInfo); }
        }

        public bool HasContactInfo2
        {
            get { return !string.IsNullOrWhiteSpace(ContactInfo2); }
        }

        public bool HasContactInfo3
        {
            get { return !string.IsNullOrWhiteSpace(ContactInfo3); }
        }

        public BitmapImage Image
        {
            get;
            set;
        }

        public bool ImageVisible
        {
            get;
            set;
        }
    }
}
