using System.Collections.Generic;

namespace MelraLin.Video.GenICam.GenApi;

/// <summary>
/// GenApi masked integer register: a single Bit, or the bit range Lsb..Msb, of an integer register
/// read through PPort at Address or PAddress.
/// </summary>
public interface IMaskedIntRegType : INodeAttributeTemplate, INodeElementTemplate, ITypeEx, INodeInvalidators
{
    AccessT AccessMode { get; set; }
    List<string> Address { get; }
    string Bit { get; set; }
    CachingModeT Cachable { get; set; }
    EndianessT Endianess { get; set; }
    string Length { get; set; }
    string Lsb { get; set; }
    string Msb { get; set; }
    string Name { get; set; }
    List<string> PAddress { get; }
    string PPort { get; set; }
    SignT Sign { get; set; }
    YesNoT Streamable { get; set; }
}
