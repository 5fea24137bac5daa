/*
 * Read-only entry view holding names, a description and a long numeric Value.
 */
namespace MelraLin.Video.GenICam;

public interface IGenICamNodeEnumEntry
{
    string Name { get; }

    string DisplayName { get; }

    string Description { get; }

    long Value { get; }
}
