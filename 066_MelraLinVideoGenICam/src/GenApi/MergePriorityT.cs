using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace MelraLin.Video.GenICam.GenApi;

[Serializable]
[GeneratedCode("XmlSchemaClassGenerator", "2.1.1057.0")]
[XmlType("MergePriority_t", Namespace = "http://www.genicam.org/GenApi/Version_1_0")]
public enum MergePriorityT
{
    [XmlEnum("-1")]
    Item1,

    [XmlEnum("0")]
    Item0,

    [XmlEnum("+1")]
    Item11,
}
