/*
 * Store product kinds: a single tour swing (0) or a bundle (1).
 */
namespace MelraLin.ObvaNex.Dto.Enums
{
    public enum ProductCategory
    {
        TourSwing = 0,
        TourSwingBundle = 1,
    }
}
