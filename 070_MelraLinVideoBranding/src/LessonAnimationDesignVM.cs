/*
 * Provides a parameterless view model with fixed text, a logo loaded from a web URI and a randomly
 * chosen image flag, implementing the same interface as the settings-driven view model.
 */
using System.Windows.Media.Imaging;

namespace MelraLin.Video.Branding;

public class LessonAnimationDesignVM : ILessonAnimationVM
{
    public LessonAnimationDesignVM()
    {
        Name = "Example Coaching Studio";
        ContactInfo = "www.coaching-studio.example";
        ContactInfo2 = "contact@coaching-studio.example";
        ContactInfo3 = "+00 000 00 000";
        Image = new BitmapImage { UriSource = new Uri("http://www.coaching-studio.example/images/logo.png") };
        // Next(100) returns 0 to 99, and 50 of those are even, so each new instance shows the
        // image with even odds.
        ImageVisible = new Random().Next(100) % 2 == 0;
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
