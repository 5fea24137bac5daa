using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace MelraLin.Video.GenICam.GenApi;

[Serializable]
[GeneratedCode("XmlSchemaClassGenerator", "2.1.1057.0")]
[XmlType("YesNo_t", Namespace = "http://www.genicam.org/GenApi/Version_1_0")]
public enum YesNoT
{
    Yes,

    No,
}
