/*
 * Raw register node contract; it redeclares AccessMode, Address and naming members that it already
 * inherits, so one public implementation satisfies both declarations.
 */
using System.Collections.Generic;

namespace MelraLin.Video.GenICam.GenApi;

public interface IRegisterType : IRegisterElementTemplate, INodeAttributeTemplate, ITypeEx
{
    AccessT AccessMode { get; set; }
    List<string> Address { get; }
    string Description { get; set; }
    string DisplayName { get; set; }
    string Name { get; set; }
}
