using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MelraLin.Video.GenICam.GenApi1;

[Serializable]
[GeneratedCode("XmlSchemaClassGenerator", "2.1.1057.0")]
[XmlType("RegisterElementTemplatePIndex", Namespace = "http://www.genicam.org/GenApi/Version_1_0")]
[DebuggerStepThrough]
[DesignerCategory("code")]
public class RegisterElementTemplatePIndex {
    [RegularExpression("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
    [Required]
    [XmlAttribute("Offset")]
    public string Offset { get; set; }

    [XmlText]
    public string Value { get; set; }
}
