namespace MelraLin.Video.GenICam.GenApi2
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Diagnostics;
    using System.Xml.Serialization;
    using MelraLin.Video.GenICam.GenApi;


    /// <summary>
    /// Root element of a schema 1.1 device description: the header attributes and every node kind,
    /// at the root and inside (nested) groups.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType("RegisterDescription", Namespace = "http://www.genicam.org/GenApi/Version_1_1", AnonymousType = true)]
    [XmlRoot("RegisterDescription", Namespace = "http://www.genicam.org/GenApi/Version_1_1")]
    public class RegisterDescription : INodesTemplate2, MelraLin.Video.GenICam.GenApi.IRegisterDescription
    {
        [XmlElement("Node")]
        public List<NodeType> Node { get; private set; } = new();

        [XmlElement("Category")]
        public List<CategoryType> Category { get; private set; } = new();

        [XmlElement("Integer")]
        public List<IntegerType> Integer { get; private set; } = new();

        [XmlElement("IntReg")]
        public List<IntRegType> IntReg { get; private set; } = new();

        [XmlElement("MaskedIntReg")]
        public List<MaskedIntRegType> MaskedIntReg { get; private set; } = new();

        [XmlElement("Boolean")]
        public List<BooleanType> Boolean { get; private set; } = new();

        [XmlElement("Command")]
        public List<CommandType> Command { get; private set; } = new();

        [XmlElement("Enumeration")]
        public List<EnumerationType> Enumeration { get; private set; } = new();

        [XmlElement("Float")]
        public List<FloatType> Float { get; private set; } = new();

        [XmlElement("FloatReg")]
        public List<FloatRegType> FloatReg { get; private set; } = new();

        [XmlElement("String")]
        public List<StringType> String { get; private set; } = new();

        [XmlElement("StringReg")]
        public List<StringRegType> StringReg { get; private set; } = new();

        [XmlElement("Register")]
        public List<RegisterType> Register { get; private set; } = new();

        [XmlElement("Converter")]
        public List<ConverterType> Converter { get; private set; } = new();

        [XmlElement("IntConverter")]
        public List<IntConverterType> IntConverter { get; private set; } = new();

        [XmlElement("SwissKnife")]
        public List<SwissKnifeType> SwissKnife { get; private set; } = new();

        [XmlElement("IntSwissKnife")]
        public List<IntSwissKnifeType> IntSwissKnife { get; private set; } = new();

        [XmlElement("Port")]
        public List<PortType> Port { get; private set; } = new();

        [XmlElement("TextDesc")]
        public List<TextDescType> TextDesc { get; private set; } = new();

        [XmlElement("IntKey")]
        public List<IntKeyType> IntKey { get; private set; } = new();

        [XmlElement("AdvFeatureLock")]
        public List<DcamLockType> AdvFeatureLock { get; private set; } = new();

        [XmlElement("SmartFeature")]
        public List<SmartFeatureAdrType> SmartFeature { get; private set; } = new();

        [XmlElement("Group")]
        public List<GroupType> Group { get; private set; } = new();

        [XmlElement("StructReg")]
        public List<StructRegType> StructReg { get; private set; } = new();

        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [Required]
        [XmlAttribute("ModelName")]
        public string ModelName { get; set; }

        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [Required]
        [XmlAttribute("VendorName")]
        public string VendorName { get; set; }

        [XmlAttribute("ToolTip")]
        public string ToolTip { get; set; }

        [Required]
        [XmlAttribute("StandardNameSpace")]
        public StandardNameSpaceT StandardNameSpace { get; set; }

        [RegularExpression("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        [Required]
        [XmlAttribute("SchemaMajorVersion")]
        public string SchemaMajorVersion { get; set; } = "1";

        [RegularExpression("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        [Required]
        [XmlAttribute("SchemaMinorVersion")]
        public string SchemaMinorVersion { get; set; } = "1";

        [RegularExpression("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        [Required]
        [XmlAttribute("SchemaSubMinorVersion")]
        public string SchemaSubMinorVersion { get; set; }

        [RegularExpression("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        [Required]
        [XmlAttribute("MajorVersion")]
        public string MajorVersion { get; set; }

        [RegularExpression("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        [Required]
        [XmlAttribute("MinorVersion")]
        public string MinorVersion { get; set; }

        [RegularExpression("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        [Required]
        [XmlAttribute("SubMinorVersion")]
        public string SubMinorVersion { get; set; }

        [Required]
        [XmlAttribute("ProductGuid")]
        public string ProductGuid { get; set; }

        [Required]
        [XmlAttribute("VersionGuid")]
        public string VersionGuid { get; set; }
    }
}
