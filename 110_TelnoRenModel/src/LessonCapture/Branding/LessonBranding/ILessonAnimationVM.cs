/*
 * Contract for the data bound by the lesson branding animation: a name and three contact lines,
 * each paired with a read-only flag for whether it has content, plus a logo image and its
 * visibility.
 */
using System.Windows.Media.Imaging;

namespace TelnoRen.Model.LessonCapture.Branding.LessonBranding
{
    public interface ILessonAnimationVM
    {
        string Name { get; set; }

        bool HasName { get; }

        string ContactInfo { get; set; }

        bool HasContactInfo { get; }

        string ContactInfo2 { get; set; }

        bool HasContactInfo2 { get; }

        string ContactInfo3 { get; set; }

        bool HasContactInfo3 { get; }

        BitmapImage Image { get; set; }

        bool ImageVisible { get; set; }
    }
}
