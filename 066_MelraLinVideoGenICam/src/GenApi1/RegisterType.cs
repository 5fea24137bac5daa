using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Xml.Serialization;

using GenApi = MelraLin.Video.GenICam.GenApi;

namespace MelraLin.Video.GenICam.GenApi1;

[Serializable]
[GeneratedCode("XmlSchemaClassGenerator", "2.1.1057.0")]
[XmlType("RegisterType", Namespace = "http://www.genicam.org/GenApi/Version_1_0")]
[DebuggerStepThrough]
[DesignerCategory("code")]
[DebuggerDisplay("{Name}")]
public class RegisterType :
    GenApi.IRegisterType,
    GenApi.IRegisterElementTemplate,
    GenApi.INodeElementTemplate,
    GenApi.INodeInvalidators,
    GenApi.INodeAttributeTemplate,
    GenApi.ITypeEx,
    IRegisterElementTemplate1 {
    [XmlElement("Length")]
    public string Length { get; set; }

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    [XmlElement("pLength")]
    public string PLength { get; set; }

    [Required]
    [XmlElement("AccessMode")]
    public GenApi.AccessT AccessMode { get; set; }

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    [XmlElement("pAlias")]
    public string PAlias { get; set; }

    [DefaultValue(GenApi.YesNoT.No)]
    [XmlElement("Streamable")]
    public GenApi.YesNoT Streamable { get; set; } = GenApi.YesNoT.No;

    [RegularExpression("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
    [XmlElement("Address")]
    public List<string> Address { get; private set; } = new();

    [XmlIgnore]
    public bool AddressSpecified => Address.Count != 0;

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    [Required]
    [XmlElement("pPort")]
    public string PPort { get; set; }

    [DefaultValue(GenApi.CachingModeT.WriteThrough)]
    [XmlElement("Cachable")]
    public GenApi.CachingModeT Cachable { get; set; }

    [XmlElement("Extension")]
    public GenApi.ExtensionType Extension { get; set; }

    [MinLength(1)]
    [XmlElement("ToolTip")]
    public string ToolTip { get; set; }

    [MinLength(1)]
    [XmlElement("Description")]
    public string Description { get; set; }

    [XmlElement("DisplayName")]
    public string DisplayName { get; set; }

    [DefaultValue(GenApi.VisibilityT.Beginner)]
    [XmlElement("Visibility")]
    public GenApi.VisibilityT Visibility { get; set; }

    [RegularExpression("([0-9A-Fa-f][0-9A-Fa-f])+")]
    [XmlElement("EventID")]
    public string EventId { get; set; }

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    [XmlElement("pIsAvailable")]
    public string PIsAvailable { get; set; }

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    [XmlElement("pIsLocked")]
    public string PIsLocked { get; set; }

    [DefaultValue(GenApi.AccessT.Rw)]
    [XmlElement("ImposedAccessMode")]
    public GenApi.AccessT ImposedAccessMode { get; set; } = GenApi.AccessT.Rw;

    [XmlElement("IntSwissKnife")]
    public List<SwissKnifeType> IntSwissKnife { get; private set; } = new();

    [XmlIgnore]
    public bool IntSwissKnifeSpecified => IntSwissKnife.Count != 0;

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    [XmlElement("pAddress")]
    public List<string> PAddress { get; private set; } = new();

    [XmlElement("pIndex")]
    public List<RegisterElementTemplatePIndex> PIndex { get; private set; } = new();

    [XmlAttribute("MergePriority")]
    public GenApi.MergePriorityT MergePriority { get; set; }

    [XmlIgnore]
    public bool MergePrioritySpecified { get; set; }

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    [Required]
    [XmlAttribute("Name")]
    public string Name { get; set; }

    [DefaultValue(GenApi.NameSpaceT.Custom)]
    [XmlAttribute("NameSpace")]
    public GenApi.NameSpaceT NameSpace { get; set; }

    [XmlIgnore]
    public bool PAddressSpecified => PAddress.Count != 0;

    [XmlIgnore]
    public bool PIndexSpecified => PIndex.Count != 0;

    [XmlElement("PollingTime")]
    public string PollingTime { get; set; }

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    [XmlElement("pInvalidator")]
    public List<string> PInvalidator { get; private set; } = new();

    [XmlIgnore]
    public bool PInvalidatorSpecified => PInvalidator.Count != 0;

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    [XmlElement("pIsImplemented")]
    public string PIsImplemented { get; set; }
}
