using System;
using System.Collections.Generic;
using MelraLin.Video.GenICam.GenApi;

namespace MelraLin.Video.GenICam.GenApi1;

[System.CodeDom.Compiler.GeneratedCode("XmlSchemaClassGenerator", "2.1.1057.0")]
[Serializable()]
[System.Diagnostics.DebuggerStepThrough()]
[System.ComponentModel.DesignerCategory("code")]
[System.Diagnostics.DebuggerDisplay("{Name}")]
[System.Xml.Serialization.XmlType("BooleanType", Namespace="http://www.genicam.org/GenApi/Version_1_0")]
public class BooleanType : IBooleanType, INodeAttributeTemplate, INodeElementTemplate, IValueType, ITypeEx
{
    [System.Xml.Serialization.XmlElementAttribute("Extension")]
    public ExtensionType Extension { get; set; }

    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.Xml.Serialization.XmlElementAttribute("ToolTip")]
    public string? ToolTip { get; set; }

    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.Xml.Serialization.XmlElementAttribute("Description")]
    public string? Description { get; set; }

    [System.Xml.Serialization.XmlElementAttribute("DisplayName")]
    public string? DisplayName { get; set; }

    [System.ComponentModel.DefaultValueAttribute(VisibilityT.Beginner)]
    [System.Xml.Serialization.XmlElementAttribute("Visibility")]
    public VisibilityT Visibility
    {
        get
        {
            return this._visibility;
        }
        set
        {
            this._visibility = value;
        }
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("([0-9A-Fa-f][0-9A-Fa-f])+")]
    [System.Xml.Serialization.XmlElementAttribute("EventID")]
    public string? EventId { get; set; }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pIsAvailable")]
    public string? PIsAvailable { get; set; }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pIsLocked")]
    public string? PIsLocked { get; set; }

    [System.ComponentModel.DefaultValueAttribute(AccessT.Rw)]
    [System.Xml.Serialization.XmlElementAttribute("ImposedAccessMode")]
    public AccessT ImposedAccessMode
    {
        get
        {
            return this._imposedAccessMode;
        }
        set
        {
            this._imposedAccessMode = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("MergePriority")]
    public MergePriorityT MergePriority { get; set; }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MergePrioritySpecified { get; set; }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.ComponentModel.DataAnnotations.RequiredAttribute()]
    [System.Xml.Serialization.XmlAttributeAttribute("Name")]
    public string? Name { get; set; }

    [System.ComponentModel.DefaultValueAttribute(NameSpaceT.Custom)]
    [System.Xml.Serialization.XmlAttributeAttribute("NameSpace")]
    public NameSpaceT NameSpace
    {
        get
        {
            return this._nameSpace;
        }
        set
        {
            this._nameSpace = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private AccessT _imposedAccessMode = AccessT.Rw;

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private NameSpaceT _nameSpace;

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private YesNoT _streamable = YesNoT.No;

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private VisibilityT _visibility;

    [System.ComponentModel.DefaultValueAttribute(YesNoT.No)]
    [System.Xml.Serialization.XmlElementAttribute("Streamable")]
    public YesNoT Streamable
    {
        get
        {
            return this._streamable;
        }
        set
        {
            this._streamable = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute("Value")]
    public bool Value { get; set; }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pValue")]
    public string? PValue { get; set; }

    [System.Xml.Serialization.XmlElementAttribute("OnValue")]
    public int OnValue { get; set; }

    [System.Xml.Serialization.XmlElementAttribute("OffValue")]
    public int OffValue { get; set; }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool OffValueSpecified { get; set; }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool OnValueSpecified { get; set; }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pAlias")]
    public string? PAlias { get; set; }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pIsImplemented")]
    public string? PIsImplemented { get; set; }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ValueSpecified { get; set; }
}

[System.CodeDom.Compiler.GeneratedCode("XmlSchemaClassGenerator", "2.1.1057.0")]
[Serializable()]
[System.Diagnostics.DebuggerStepThrough()]
[System.ComponentModel.DesignerCategory("code")]
[System.Diagnostics.DebuggerDisplay("{Name}")]
[System.Xml.Serialization.XmlType("CategoryType", Namespace="http://www.genicam.org/GenApi/Version_1_0")]
public class CategoryType : INodeElementTemplate, INodeAttributeTemplate
{
    public CategoryType()
    {
        this._pFeature = new List<string>();
    }

    [System.Xml.Serialization.XmlElementAttribute("Extension")]
    public ExtensionType Extension { get; set; }

    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.Xml.Serialization.XmlElementAttribute("ToolTip")]
    public string? ToolTip { get; set; }

    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.Xml.Serialization.XmlElementAttribute("Description")]
    public string? Description { get; set; }

    [System.Xml.Serialization.XmlElementAttribute("DisplayName")]
    public string? DisplayName { get; set; }

    [System.ComponentModel.DefaultValueAttribute(VisibilityT.Beginner)]
    [System.Xml.Serialization.XmlElementAttribute("Visibility")]
    public VisibilityT Visibility
    {
        get
        {
            return this._visibility;
        }
        set
        {
            this._visibility = value;
        }
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("([0-9A-Fa-f][0-9A-Fa-f])+")]
    [System.Xml.Serialization.XmlElementAttribute("EventID")]
    public string? EventId { get; set; }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pIsAvailable")]
    public string? PIsAvailable { get; set; }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pIsLocked")]
    public string? PIsLocked { get; set; }

    [System.ComponentModel.DefaultValueAttribute(AccessT.Rw)]
    [System.Xml.Serialization.XmlElementAttribute("ImposedAccessMode")]
    public AccessT ImposedAccessMode
    {
        get
        {
            return this._imposedAccessMode;
        }
        set
        {
            this._imposedAccessMode = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("MergePriority")]
    public MergePriorityT MergePriority { get; set; }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MergePrioritySpecified { get; set; }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.ComponentModel.DataAnnotations.RequiredAttribute()]
    [System.Xml.Serialization.XmlAttributeAttribute("Name")]
    public string? Name { get; set; }

    [System.ComponentModel.DefaultValueAttribute(NameSpaceT.Custom)]
    [System.Xml.Serialization.XmlAttributeAttribute("NameSpace")]
    public NameSpaceT NameSpace
    {
        get
        {
            return this._nameSpace;
        }
        set
        {
            this._nameSpace = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private AccessT _imposedAccessMode = AccessT.Rw;

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private NameSpaceT _nameSpace;

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private List<string> _pFeature;

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private VisibilityT _visibility;

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pAlias")]
    public string? PAlias { get; set; }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pFeature")]
    public List<string> PFeature
    {
        get
        {
            return this._pFeature;
        }
        private set
        {
            this._pFeature = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool PFeatureSpecified
    {
        get
        {
            return this.PFeature.Count != 0;
        }
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pIsImplemented")]
    public string? PIsImplemented { get; set; }
}

[System.CodeDom.Compiler.GeneratedCode("XmlSchemaClassGenerator", "2.1.1057.0")]
[Serializable()]
[System.Diagnostics.DebuggerStepThrough()]
[System.ComponentModel.DesignerCategory("code")]
[System.Diagnostics.DebuggerDisplay("{Name}")]
[System.Xml.Serialization.XmlType("CommandType", Namespace="http://www.genicam.org/GenApi/Version_1_0")]
public class CommandType : ICommandType, INodeElementTemplate, INodeAttributeTemplate, ITypeEx
{
    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pAlias")]
    public string? PAlias { get; set; }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
    [System.Xml.Serialization.XmlElementAttribute("Value")]
    public string? Value { get; set; }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pValue")]
    public string? PValue { get; set; }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
    [System.Xml.Serialization.XmlElementAttribute("CommandValue")]
    public string? CommandValue { get; set; }

    [System.Xml.Serialization.XmlElementAttribute("Extension")]
    public ExtensionType Extension { get; set; }

    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.Xml.Serialization.XmlElementAttribute("ToolTip")]
    public string? ToolTip { get; set; }

    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.Xml.Serialization.XmlElementAttribute("Description")]
    public string? Description { get; set; }

    [System.Xml.Serialization.XmlElementAttribute("DisplayName")]
    public string? DisplayName { get; set; }

    [System.ComponentModel.DefaultValueAttribute(VisibilityT.Beginner)]
    [System.Xml.Serialization.XmlElementAttribute("Visibility")]
    public VisibilityT Visibility
    {
        get
        {
            return this._visibility;
        }
        set
        {
            this._visibility = value;
        }
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("([0-9A-Fa-f][0-9A-Fa-f])+")]
    [System.Xml.Serialization.XmlElementAttribute("EventID")]
    public string? EventId { get; set; }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pIsAvailable")]
    public string? PIsAvailable { get; set; }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pIsLocked")]
    public string? PIsLocked { get; set; }

    [System.ComponentModel.DefaultValueAttribute(AccessT.Rw)]
    [System.Xml.Serialization.XmlElementAttribute("ImposedAccessMode")]
    public AccessT ImposedAccessMode
    {
        get
        {
            return this._imposedAccessMode;
        }
        set
        {
            this._imposedAccessMode = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("MergePriority")]
    public MergePriorityT MergePriority { get; set; }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MergePrioritySpecified { get; set; }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.ComponentModel.DataAnnotations.RequiredAttribute()]
    [System.Xml.Serialization.XmlAttributeAttribute("Name")]
    public string? Name { get; set; }

    [System.ComponentModel.DefaultValueAttribute(NameSpaceT.Custom)]
    [System.Xml.Serialization.XmlAttributeAttribute("NameSpace")]
    public NameSpaceT NameSpace
    {
        get
        {
            return this._nameSpace;
        }
        set
        {
            this._nameSpace = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private AccessT _imposedAccessMode = AccessT.Rw;

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private NameSpaceT _nameSpace;

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private VisibilityT _visibility;

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pCommandValue")]
    public string? PCommandValue { get; set; }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pIsImplemented")]
    public string? PIsImplemented { get; set; }

    [System.Xml.Serialization.XmlElementAttribute("PollingTime")]
    public string? PollingTime { get; set; }
}

[System.CodeDom.Compiler.GeneratedCode("XmlSchemaClassGenerator", "2.1.1057.0")]
[Serializable()]
[System.Diagnostics.DebuggerStepThrough()]
[System.ComponentModel.DesignerCategory("code")]
[System.Diagnostics.DebuggerDisplay("{Name}")]
[System.Xml.Serialization.XmlType("ConverterType", Namespace="http://www.genicam.org/GenApi/Version_1_0")]
public class ConverterType : IConverterType, INodeElementTemplate, INodeAttributeTemplate, IValueType, ITypeEx
{
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private List<ConverterTypePVariable> _pVariable;

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private SlopeT _slope = SlopeT.Automatic;

    public ConverterType()
    {
        this._pVariable = new List<ConverterTypePVariable>();
    }

    [System.Xml.Serialization.XmlElementAttribute("Extension")]
    public ExtensionType Extension { get; set; }

    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.Xml.Serialization.XmlElementAttribute("ToolTip")]
    public string? ToolTip { get; set; }
    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.Xml.Serialization.XmlElementAttribute("Description")]
    public string? Description { get; set; }

    [System.Xml.Serialization.XmlElementAttribute("DisplayName")]
    public string? DisplayName { get; set; }

    [System.ComponentModel.DefaultValueAttribute(VisibilityT.Beginner)]
    [System.Xml.Serialization.XmlElementAttribute("Visibility")]
    public VisibilityT Visibility
    {
        get
        {
            return this._visibility;
        }
        set
        {
            this._visibility = value;
        }
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("([0-9A-Fa-f][0-9A-Fa-f])+")]
    [System.Xml.Serialization.XmlElementAttribute("EventID")]
    public string? EventId { get; set; }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pAlias")]
    public string? PAlias { get; set; }

    [System.ComponentModel.DefaultValueAttribute(YesNoT.No)]
    [System.Xml.Serialization.XmlElementAttribute("Streamable")]
    public YesNoT Streamable
    {
        get
        {
            return this._streamable;
        }
        set
        {
            this._streamable = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute("pVariable")]
    public List<ConverterTypePVariable> PVariable
    {
        get
        {
            return this._pVariable;
        }
        private set
        {
            this._pVariable = value;
        }
    }

    [System.ComponentModel.DataAnnotations.RequiredAttribute()]
    [System.Xml.Serialization.XmlElementAttribute("FormulaTo")]
    public string? FormulaTo { get; set; }

    [System.ComponentModel.DataAnnotations.RequiredAttribute()]
    [System.Xml.Serialization.XmlElementAttribute("FormulaFrom")]
    public string? FormulaFrom { get; set; }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pIsAvailable")]
    public string? PIsAvailable { get; set; }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pIsLocked")]
    public string? PIsLocked { get; set; }

    [System.ComponentModel.DefaultValueAttribute(AccessT.Rw)]
    [System.Xml.Serialization.XmlElementAttribute("ImposedAccessMode")]
    public AccessT ImposedAccessMode
    {
        get
        {
            return this._imposedAccessMode;
        }
        set
        {
            this._imposedAccessMode = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("MergePriority")]
    public MergePriorityT MergePriority { get; set; }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MergePrioritySpecified { get; set; }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.ComponentModel.DataAnnotations.RequiredAttribute()]
    [System.Xml.Serialization.XmlAttributeAttribute("Name")]
    public string? Name { get; set; }

    [System.ComponentModel.DefaultValueAttribute(NameSpaceT.Custom)]
    [System.Xml.Serialization.XmlAttributeAttribute("NameSpace")]
    public NameSpaceT NameSpace
    {
        get
        {
            return this._nameSpace;
        }
        set
        {
            this._nameSpace = value;
        }
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pIsImplemented")]
    public string? PIsImplemented { get; set; }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pValue")]
    public string? PValue { get; set; }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool PVariableSpecified
    {
        get
        {
            return this.PVariable.Count != 0;
        }
    }

    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.Xml.Serialization.XmlElementAttribute("Unit")]
    public string? Unit { get; set; }

    [System.Xml.Serialization.XmlElementAttribute("Representation")]
    public RepresentationT Representation { get; set; }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool RepresentationSpecified { get; set; }

    [System.ComponentModel.DefaultValueAttribute(SlopeT.Automatic)]
    [System.Xml.Serialization.XmlElementAttribute("Slope")]
    public SlopeT Slope
    {
        get
        {
            return this._slope;
        }
        set
        {
            this._slope = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private AccessT _imposedAccessMode = AccessT.Rw;

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private NameSpaceT _nameSpace;

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private YesNoT _streamable = YesNoT.No;

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private VisibilityT _visibility;
}

[System.CodeDom.Compiler.GeneratedCode("XmlSchemaClassGenerator", "2.1.1057.0")]
[Serializable()]
[System.Diagnostics.DebuggerStepThrough()]
[System.ComponentModel.DesignerCategory("code")]
[System.Xml.Serialization.XmlType("ConverterTypePVariable", Namespace="http://www.genicam.org/GenApi/Version_1_0")]
public class ConverterTypePVariable
{
    [System.ComponentModel.DataAnnotations.RequiredAttribute()]
    [System.Xml.Serialization.XmlAttributeAttribute("Name")]
    public string? Name { get; set; }

    [System.Xml.Serialization.XmlTextAttribute()]
    public string? Value { get; set; }
}
