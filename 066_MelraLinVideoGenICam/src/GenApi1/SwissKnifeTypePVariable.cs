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
[XmlType("SwissKnifeTypePVariable", Namespace = "http://www.genicam.org/GenApi/Version_1_0")]
public class SwissKnifeTypePVariable
{
    [Required]
    [XmlAttribute("Name")]
    public string Name { get; set; }

    [XmlText]
    public string Value { get; set; }
}
