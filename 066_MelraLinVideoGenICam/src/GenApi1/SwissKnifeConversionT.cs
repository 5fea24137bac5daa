using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MelraLin.Video.GenICam.GenApi1;

[Serializable]
[DebuggerStepThrough]
[DesignerCategory("code")]
[GeneratedCode("XmlSchemaClassGenerator", "2.1.1057.0")]
[XmlType("SwissKnifeConversion_t", Namespace = "http://www.genicam.org/GenApi/Version_1_0")]
public class SwissKnifeConversionT
{
    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    [Required]
    [XmlAttribute("Input")]
    public string Input { get; set; }

    [XmlText]
    public string Value { get; set; }
}
