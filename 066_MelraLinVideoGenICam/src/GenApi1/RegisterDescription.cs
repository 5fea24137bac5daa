using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MelraLin.Video.GenICam.GenApi1;

[Serializable]
[GeneratedCode("XmlSchemaClassGenerator", "2.1.1057.0")]
[XmlType("RegisterDescription", Namespace = "http://www.genicam.org/GenApi/Version_1_0", AnonymousType = true)]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlRoot("RegisterDescription", Namespace = "http://www.genicam.org/GenApi/Version_1_0")]
public class RegisterDescription : INodesTemplate, MelraLin.Video.GenICam.GenApi.IRegisterDescription {
    [XmlElement("Port")]
    public List<PortType> Port { get; private set; } = new();

    [XmlElement("TextDesc")]
    public List<TextDescType> TextDesc { get; private set; } = new();

    [XmlElement("IntKey")]
    public List<IntKeyType> IntKey { get; private set; } = new();

    [XmlElement("AdvFeatureLock")]
    public List<DcamLockType> AdvFeatureLock { get; private set; } = new();

    [XmlIgnore]
    public bool AdvFeatureLockSpecified => AdvFeatureLock.Count != 0;

    [XmlElement("IntReg")]
    public List<IntRegType> IntReg { get; private set; } = new();

    [XmlElement("MaskedIntReg")]
    public List<MaskedIntRegType> MaskedIntReg { get; private set; } = new();

    [XmlElement("Boolean")]
    public List<BooleanType> Boolean { get; private set; } = new();

    [XmlIgnore]
    public bool BooleanSpecified => Boolean.Count != 0;

    [XmlElement("Node")]
    public List<NodeType> Node { get; private set; } = new();

    [XmlElement("Category")]
    public List<CategoryType> Category { get; private set; } = new();

    [XmlIgnore]
    public bool CategorySpecified => Category.Count != 0;

    [XmlElement("Command")]
    public List<CommandType> Command { get; private set; } = new();

    [XmlIgnore]
    public bool CommandSpecified => Command.Count != 0;

    [XmlElement("FloatReg")]
    public List<FloatRegType> FloatReg { get; private set; } = new();

    [XmlElement("StringReg")]
    public List<StringRegType> StringReg { get; private set; } = new();

    [XmlElement("Register")]
    public List<RegisterType> Register { get; private set; } = new();

    [XmlElement("Converter")]
    public List<ConverterType> Converter { get; private set; } = new();

    [XmlIgnore]
    public bool ConverterSpecified => Converter.Count != 0;

    [XmlElement("Enumeration")]
    public List<EnumerationType> Enumeration { get; private set; } = new();

    [XmlElement("EnumEntry")]
    public List<EnumEntryType> EnumEntry { get; private set; } = new();

    [XmlIgnore]
    public bool EnumEntrySpecified => EnumEntry.Count != 0;

    [XmlIgnore]
    public bool EnumerationSpecified => Enumeration.Count != 0;

    [XmlElement("Float")]
    public List<FloatType> Float { get; private set; } = new();

    [XmlIgnore]
    public bool FloatRegSpecified => FloatReg.Count != 0;

    [XmlIgnore]
    public bool FloatSpecified => Float.Count != 0;

    [XmlElement("SmartFeature")]
    public List<SmartFeatureAdrType> SmartFeature { get; private set; } = new();

    [XmlElement("Group")]
    public List<GroupType> Group { get; private set; } = new();

    [XmlIgnore]
    public bool GroupSpecified => Group.Count != 0;

    [XmlElement("IntConverter")]
    public List<IntConverterType> IntConverter { get; private set; } = new();

    [XmlIgnore]
    public bool IntConverterSpecified => IntConverter.Count != 0;

    [XmlElement("Integer")]
    public List<IntegerType> Integer { get; private set; } = new();

    [XmlIgnore]
    public bool IntegerSpecified => Integer.Count != 0;

    [XmlIgnore]
    public bool IntKeySpecified => IntKey.Count != 0;

    [XmlIgnore]
    public bool IntRegSpecified => IntReg.Count != 0;

    [XmlElement("SwissKnife")]
    public List<SwissKnifeType> SwissKnife { get; private set; } = new();

    [XmlElement("IntSwissKnife")]
    public List<SwissKnifeType> IntSwissKnife { get; private set; } = new();

    [XmlIgnore]
    public bool IntSwissKnifeSpecified => IntSwissKnife.Count != 0;

    [RegularExpression("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
    [Required]
    [XmlAttribute("MajorVersion")]
    public string MajorVersion { get; set; }

    [XmlIgnore]
    public bool MaskedIntRegSpecified => MaskedIntReg.Count != 0;

    [RegularExpression("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
    [Required]
    [XmlAttribute("MinorVersion")]
    public string MinorVersion { get; set; }

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    [Required]
    [XmlAttribute("ModelName")]
    public string ModelName { get; set; }

    [XmlIgnore]
    public bool NodeSpecified => Node.Count != 0;

    [XmlIgnore]
    public bool PortSpecified => Port.Count != 0;

    [Required]
    [XmlAttribute("ProductGuid")]
    public string ProductGuid { get; set; }

    [XmlIgnore]
    public bool RegisterSpecified => Register.Count != 0;

    [RegularExpression("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
    [Required]
    [XmlAttribute("SchemaMajorVersion")]
    public string SchemaMajorVersion { get; set; } = "1";

    [RegularExpression("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
    [Required]
    [XmlAttribute("SchemaMinorVersion")]
    public string SchemaMinorVersion { get; set; } = "0";

    [RegularExpression("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
    [Required]
    [XmlAttribute("SchemaSubMinorVersion")]
    public string SchemaSubMinorVersion { get; set; }

    [XmlIgnore]
    public bool SmartFeatureSpecified => SmartFeature.Count != 0;

    [Required]
    [XmlAttribute("StandardNameSpace")]
    public StandardNameSpaceT StandardNameSpace { get; set; }

    [XmlIgnore]
    public bool StringRegSpecified => StringReg.Count != 0;

    [XmlElement("StructReg")]
    public List<StructRegType> StructReg { get; private set; } = new();

    [XmlIgnore]
    public bool StructRegSpecified => StructReg.Count != 0;

    [RegularExpression("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
    [Required]
    [XmlAttribute("SubMinorVersion")]
    public string SubMinorVersion { get; set; }

    [XmlIgnore]
    public bool SwissKnifeSpecified => SwissKnife.Count != 0;

    [XmlIgnore]
    public bool TextDescSpecified => TextDesc.Count != 0;

    [XmlAttribute("ToolTip")]
    public string ToolTip { get; set; }

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    [Required]
    [XmlAttribute("VendorName")]
    public string VendorName { get; set; }

    [Required]
    [XmlAttribute("VersionGuid")]
    public string VersionGuid { get; set; }
}
