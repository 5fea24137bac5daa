/*
 * String register contract that redeclares register and naming members from its base interfaces;
 * an implementing class can satisfy each redeclared pair with a single public member.
 */
using System.Collections.Generic;

namespace MelraLin.Video.GenICam.GenApi;


public interface IStringRegType : IRegisterElementTemplate, INodeAttributeTemplate, ITypeEx
{
    List<string> Address { get; }
    string Description { get; set; }
    string DisplayName { get; set; }
    string Name { get; set; }
    List<string> PAddress { get; }
    List<string> PInvalidator { get; }
    string PLength { get; set; }
    string PPort { get; set; }
    YesNoT Streamable { get; set; }
}
