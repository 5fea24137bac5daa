/*
 * Runtime enumeration node whose Value is an entry object, not a raw number.
 */
namespace MelraLin.Video.GenICam;

public interface IGenICamNodeEnum : IGenICamValueNode
{
    IGenICamNodeEnumEntry[] Entries { get; }

    IGenICamNodeEnumEntry Value { get; set; }
}
