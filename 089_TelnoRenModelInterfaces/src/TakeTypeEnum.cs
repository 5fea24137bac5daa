namespace TelnoRen.Model.Interfaces;

/// <summary>
/// Records where a take came from; the numbers are stored, so existing values must keep their
/// numbers.
/// </summary>
public enum TakeTypeEnum
{
    CreatedLocal = 0,             // Created on this device
    ImportedFromTake = 1,         // Imported from Take OS (old version)
    ImportedVideo = 2,            // Imported from a portable device (SD Card, USB, etc)
    ImportedFromWebsite = 3,      // Imported from the website
    ImportedFromV1 = 4,           // Imported from SA 1.0
    ImportedFromJC = 5,           // Imported from Joomla, deprecated.
}
