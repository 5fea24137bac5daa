using System;
using System.Collections.Generic;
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
[XmlType("SwissKnifeType", Namespace = "http://www.genicam.org/GenApi/Version_1_0")]
public class SwissKnifeType : ISwissKnifeType
{
    [XmlIgnore]
    NameSpaceT _nameSpace;

    [XmlIgnore]
    List<SwissKnifeTypePVariable> _pVariable;

    [XmlIgnore]
    VisibilityT _visibility;

    [XmlIgnore]
    AccessT _imposedAccessMode = AccessT.Rw;

    [XmlIgnore]
    YesNoT _streamable = YesNoT.No;

    public SwissKnifeType()
    {
        _pVariable = [];
    }

    [XmlElement("Extension")]
    public ExtensionType Extension { get; set; }

    [MinLength(1)]
    [XmlElement("ToolTip")]
    public string ToolTip { get; set; }

    [MinLength(1)]
    [XmlElement("Description")]
    public string Description { get; set; }

    [XmlElement("DisplayName")]
    public string DisplayName { get; set; }

    [DefaultValue(VisibilityT.Beginner)]
    [XmlElement("Visibility")]
    public VisibilityT Visibility
    {
        get => _visibility;
        set => _visibility = value;
    }

    [RegularExpression("([0-9A-Fa-f][0-9A-Fa-f])+")]
    [XmlElement("EventID")]
    public string EventId { get; set; }

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    [XmlElement("pAlias")]
    public string PAlias { get; set; }

    [DefaultValue(YesNoT.No)]
    [XmlElement("Streamable")]
    public YesNoT Streamable
    {
        get => _streamable;
        set => _streamable = value;
    }

    [XmlElement("pVariable")]
    public List<SwissKnifeTypePVariable> PVariable
    {
        get => _pVariable;
        private set => _pVariable = value;
    }

    [Required]
    [XmlElement("Formula")]
    public string Formula { get; set; }

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    [XmlElement("pIsAvailable")]
    public string PIsAvailable { get; set; }

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    [XmlElement("pIsLocked")]
    public string PIsLocked { get; set; }

    [DefaultValue(AccessT.Rw)]
    [XmlElement("ImposedAccessMode")]
    public AccessT ImposedAccessMode
    {
        get => _imposedAccessMode;
        set => _imposedAccessMode = value;
    }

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

    [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
    [XmlElement("pIsImplemented")]
    public string PIsImplemented { get; set; }

    [XmlIgnore]
    public bool PVariableSpecified => PVariable.Count != 0;

    [XmlElement("Representation")]
    public RepresentationT Representation { get; set; }

    [XmlIgnore]
    public bool RepresentationSpecified { get; set; }
}
