/*
 * Attribute carrying one settable Name string, with no declared usage restrictions.
 */
namespace MelraLin.Video.Halcon;

internal sealed class HalconInterfaceNameAttribute : Attribute
{
    public string Name { get; set; }
}
