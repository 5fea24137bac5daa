using System.Collections.Generic;

namespace MelraLin.Video.GenICam.GenApi;

/// <summary>
/// GenApi integer register; the value is read through PPort at Address or PAddress, Length bytes
/// long (or as given by the node named in PLength), with the byte order in Endianess and the sign
/// in Sign.
/// </summary>
public interface IIntRegType : INodeAttributeTemplate, INodeElementTemplate, ITypeEx, INodeInvalidators
{
    AccessT AccessMode { get; set; }
    List<string> Address { get; }
    CachingModeT Cachable { get; set; }
    EndianessT Endianess { get; set; }
    string Length { get; set; }
    string Name { get; set; }
    List<string> PAddress { get; }
    string PLength { get; set; }
    string PPort { get; set; }
    SignT Sign { get; set; }
    YesNoT Streamable { get; set; }
}
