/*
 * Data that a lesson animation binds to: a name, three contact lines and an image with a
 * visibility flag, with each text paired with a read-only Has flag.
 */
using System.Windows.Media.Imaging;

namespace MelraLin.Video.Branding;

public interface ILessonAnimationVM
{
    string Name { get; set; }


    string ContactInfo { get; set; }

    string ContactInfo2 { get; set; }

    public string ContactInfo3 { get; set; }

    BitmapImage Image { get; set; }

    bool ImageVisible { get; set; }


    bool HasName { get; }
    bool HasContactInfo { get; }
    bool HasContactInfo2 { get; }
    public bool HasContactInfo3 { get; }
}
