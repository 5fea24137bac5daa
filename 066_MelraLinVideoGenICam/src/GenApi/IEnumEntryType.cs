/*
 * A single enumeration entry whose Symbolic and Value are both held as strings.
 */
namespace MelraLin.Video.GenICam.GenApi;


public interface IEnumEntryType : INodeElementTemplate, INodeAttributeTemplate, ITypeEx
{
    string Symbolic { get; set; }
    string Value { get; set; }
}
