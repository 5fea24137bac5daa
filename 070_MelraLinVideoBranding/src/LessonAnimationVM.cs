/*
 * Copies the lesson's name and three contact lines into bindable properties. When the configured
 * image file exists in the images directory, it also loads that file as a bitmap and marks it
 * visible. The Has flags report whether each text field holds non-whitespace text. Everything is
 * read once in the constructor, so later edits to the settings do not reach this instance.
 */
using System.IO;
using System.Windows.Media.Imaging;
using MotionCatalyst.Settings.Program;
using TelnoRen.Installation.Info;


namespace MelraLin.Video.Branding;

public sealed class LessonAnimationVM
    : ILessonAnimationVM
{
    public LessonAnimationVM(LessonSettings lessonSettings, IApplicationPaths applicationPaths)
    {
        Name = lessonSettings.Name;
        ContactInfo = lessonSettings.ContactInformation;
        ContactInfo2 = lessonSettings.ContactInformation2;
        ContactInfo3 = lessonSettings.ContactInformation3;
        // Only null is screened out here. An empty name combines to the images directory path
        // itself, for which File.Exists is false, so no image is shown.
        if (lessonSettings.ImageFileName != null)
        {
            var imageFile = Path.Combine(applicationPaths.ImagesDir.FullName, lessonSettings.ImageFileName);
            // When the file is absent, Image stays null and ImageVisible stays false.
            if (File.Exists(imageFile))
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // IgnoreImageCache bypasses any cached copy for this URI, so a replaced logo shows
                // its new content. OnLoad reads the file fully during loading, so it is not kept
                // open afterwards.
                bitmap.CreateOptions = BitmapCreateOptions.DelayCreation | BitmapCreateOptions.IgnoreImageCache;
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.UriSource = new Uri(imageFile, UriKind.Absolute);
                bitmap.EndInit();
                Image = bitmap;
                ImageVisible = true;
            }
        }
    }

    public string Name { get; set; }
    public string ContactInfo { get; set; }
    public string ContactInfo2 { get; set; }
    public string ContactInfo3 { get; set; }
    public BitmapImage Image { get; set; }
    public bool ImageVisible { get; set; }

    public bool HasName => !string.IsNullOrWhiteSpace(Name);

    public bool HasContactInfo => !string.IsNullOrWhiteSpace(ContactInfo);

    public bool HasContactInfo2 => !string.IsNullOrWhiteSpace(ContactInfo2);

    public bool HasContactInfo3 => !string.IsNullOrWhiteSpace(ContactInfo3);
}
