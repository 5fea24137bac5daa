/*
 * Read-only model, vendor and version info; MajorVersion and MinorVersion are strings, not
 * numbers.
 */
namespace MelraLin.Video.GenICam.GenApi;


public interface IRegisterDescription
{
    string ModelName { get; }
    string MajorVersion { get; }
    string MinorVersion { get; }

    string VendorName { get; }
}
