using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Xml.Serialization;
using MelraLin.Video.GenICam.GenApi;

namespace MelraLin.Video.GenICam.GenApi1;

[Serializable]
[DebuggerDisplay("{Name}")]
[DebuggerStepThrough]
[DesignerCategory("code")]
[GeneratedCode("XmlSchemaClassGenerator", "2.1.1057.0")]
[XmlType("TextDescType", Namespace = "http://www.genicam.org/GenApi/Version_1_0")]
public class TextDescType : INodeAttributeTemplate
{
    [XmlIgnore]
    NameSpaceT _nameSpace;

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    [Required]
    [XmlElement("p1212Parser")]
    public string P1212Parser { get; set; }

    [RegularExpression("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
    [Required]
    [XmlElement("Key")]
    public string Key { get; set; }

    [XmlAttribute("MergePriority")]
    public MergePriorityT MergePriority { get; set; }

    [XmlIgnore]
    public bool MergePrioritySpecified { get; set; }

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    [Required]
    [XmlAttribute("Name")]
    public string Name { get; set; }

    [DefaultValue(NameSpaceT.Custom)]
    [XmlAttribute("NameSpace")]
    public NameSpaceT NameSpace
    {
        get => _nameSpace;
        set => _nameSpace = value;
    }
}
