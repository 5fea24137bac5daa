/*
 * Float register contract: where the value is found (Address, PPort, PLength), its byte order and
 * caching mode, and, through INodeInvalidators, which names invalidate it.
 */
using System.Collections.Generic;

namespace MelraLin.Video.GenICam.GenApi;

public interface IFloatRegType : INodeAttributeTemplate, INodeElementTemplate, ITypeEx, INodeInvalidators
{
    AccessT AccessMode { get; set; }
    /// <summary>
    /// Address is a list, so a single register can carry more than one address entry.
    /// </summary>
    List<string> Address { get; }
    CachingModeT Cachable { get; set; }
    EndianessT Endianess { get; set; }
    string Name { get; set; }
    string PLength { get; set; }
    string PPort { get; set; }
    YesNoT Streamable { get; set; }
    string Unit { get; set; }
}
