using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace MelraLin.Video.GenICam.GenApi;

[GeneratedCode("XmlSchemaClassGenerator", "2.1.1057.0")]
public interface IRegisterElementTemplate : INodeElementTemplate, INodeInvalidators
{
    AccessT AccessMode { get; set; }

    [RegularExpression("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
    List<string> Address { get; }

    [DefaultValue(CachingModeT.WriteThrough)]
    CachingModeT Cachable { get; set; }

    string Length { get; set; }

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    List<string> PAddress { get; }

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    List<string> PInvalidator { get; }

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    string PLength { get; set; }

    string PollingTime { get; set; }

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    string PPort { get; set; }

    [DefaultValue(YesNoT.No)]
    YesNoT Streamable { get; set; }
}
