/*
 * Describes a DirectShow filter by name, description, file name and moniker string.
 */
namespace MelraLin.Video.DirectShow.Misc;

public interface IDSFilter
{
    string Description { get; }
    string FileName { get; }
    string MonikerString { get; }
    string Name { get; }
}
