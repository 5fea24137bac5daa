using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace MelraLin.Video.GenICam.GenApi;

[Serializable]
[GeneratedCode("XmlSchemaClassGenerator", "2.1.1057.0")]
[XmlType("CachingMode_t", Namespace = "http://www.genicam.org/GenApi/Version_1_0")]
public enum CachingModeT
{
    [Description("Cache on write and write into register")]
    WriteThrough,

    [Description("Write w/o cache, read updates cache")]
    WriteAround,

    [Description("Do not perform caching")]
    NoCache,
}
