/*
 * Contract for a lesson branding view model with settable name, three contact fields and an image,
 * plus read-only Has flags for the name and each contact field.
 */
namespace TelnoRen.Model.LessonCapture.Branding.LessonBranding;

public interface ILessonAnimationVM
{
    string Name { get; set; }
    string ContactInfo { get; set; }
    string ContactInfo2 { get; set; }
    string ContactInfo3 { get; set; }
    System.Windows.Media.Imaging.BitmapImage Image { get; set; }
    bool ImageVisible { get; set; }

    bool HasName { get; }
    bool HasContactInfo { get; }
    bool HasContactInfo2 { get; }
    bool HasContactInfo3 { get; }
}
