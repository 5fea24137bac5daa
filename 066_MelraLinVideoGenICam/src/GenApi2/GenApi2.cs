namespace MelraLin.Video.GenICam.GenApi2;

using MelraLin.Video.GenICam.GenApi;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

[System.Serializable()]
[System.Xml.Serialization.XmlTypeAttribute("BooleanType", Namespace = "http://www.genicam.org/GenApi/Version_1_1")]
[Description("A node for issuing boolean values based on an integer node")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Diagnostics.DebuggerDisplayAttribute("{Name}")]
public class BooleanType : IBooleanType, INodeAttributeTemplate, INodeElementTemplate, IValueType, ITypeEx, INodeInvalidators, INodeElementTemplate2, INodeAttributeTemplate2
{
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private NameSpaceT _nameSpace;

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private List<string> _pError;
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private List<string> _pInvalidator;
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private List<string> _pSelected;

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private VisibilityT _visibility;

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private AccessT _imposedAccessMode = AccessT.Rw;

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private YesNoT _isDeprecated = YesNoT.No;
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private YesNoT _streamable = YesNoT.No;

    public BooleanType()
    {
        _pError = new List<string>();
        _pInvalidator = new List<string>();
        _pSelected = new List<string>();
    }

    [System.Xml.Serialization.XmlElementAttribute("Extension")]
    public ExtensionType Extension
    {
        get;
        set;
    }

    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.Xml.Serialization.XmlElementAttribute("ToolTip")]
    public string ToolTip
    {
        get;
        set;
    }

    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.Xml.Serialization.XmlElementAttribute("Description")]
    public string Description
    {
        get;
        set;
    }

    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.Xml.Serialization.XmlElementAttribute("DisplayName")]
    public string DisplayName
    {
        get;
        set;
    }

    [System.ComponentModel.DefaultValueAttribute(VisibilityT.Beginner)]
    [System.Xml.Serialization.XmlElementAttribute("Visibility")]
    public VisibilityT Visibility
    {
        get
        {
            return _visibility;
        }
        set
        {
            _visibility = value;
        }
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("http://.+")]
    [System.Xml.Serialization.XmlElementAttribute("DocuURL")]
    public string DocuUrl
    {
        get;
        set;
    }

    [System.ComponentModel.DefaultValueAttribute(YesNoT.No)]
    [System.Xml.Serialization.XmlElementAttribute("IsDeprecated")]
    public YesNoT IsDeprecated
    {
        get
        {
            return _isDeprecated;
        }
        set
        {
            _isDeprecated = value;
        }
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("([0-9A-Fa-f][0-9A-Fa-f])+")]
    [System.Xml.Serialization.XmlElementAttribute("EventID")]
    public string EventId
    {
        get;
        set;
    }

    [System.Xml.Serialization.XmlAttributeAttribute("ExposeStatic")]
    public YesNoT ExposeStatic
    {
        get;
        set;
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ExposeStaticSpecified
    {
        get;
        set;
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pIsAvailable")]
    public string PIsAvailable
    {
        get;
        set;
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pIsLocked")]
    public string PIsLocked
    {
        get;
        set;
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pBlockPolling")]
    public string PBlockPolling
    {
        get;
        set;
    }

    [System.ComponentModel.DefaultValueAttribute(AccessT.Rw)]
    [System.Xml.Serialization.XmlElementAttribute("ImposedAccessMode")]
    public AccessT ImposedAccessMode
    {
        get
        {
            return _imposedAccessMode;
        }
        set
        {
            _imposedAccessMode = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("MergePriority")]
    public MergePriorityT MergePriority
    {
        get;
        set;
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MergePrioritySpecified
    {
        get;
        set;
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.ComponentModel.DataAnnotations.RequiredAttribute()]
    [System.Xml.Serialization.XmlAttributeAttribute("Name")]
    public string Name
    {
        get;
        set;
    }

    [System.ComponentModel.DefaultValueAttribute(NameSpaceT.Custom)]
    [System.Xml.Serialization.XmlAttributeAttribute("NameSpace")]
    public NameSpaceT NameSpace
    {
        get
        {
            return _nameSpace;
        }
        set
        {
            _nameSpace = value;
        }
    }

    [System.ComponentModel.DefaultValueAttribute(YesNoT.No)]
    [System.Xml.Serialization.XmlElementAttribute("Streamable")]
    public YesNoT Streamable
    {
        get
        {
            return _streamable;
        }
        set
        {
            _streamable = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute("Value")]
    public bool Value
    {
        get;
        set;
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pValue")]
    public string PValue
    {
        get;
        set;
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
    [System.Xml.Serialization.XmlElementAttribute("OnValue")]
    public string OnValue
    {
        get;
        set;
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
    [System.Xml.Serialization.XmlElementAttribute("OffValue")]
    public string OffValue
    {
        get;
        set;
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pError")]
    public List<string> PError
    {
        get
        {
            return _pError;
        }
        private set
        {
            _pError = value;
        }
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pAlias")]
    public string PAlias
    {
        get;
        set;
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pCastAlias")]
    public string PCastAlias
    {
        get;
        set;
    }

    [XmlIgnoreAttribute]
    public bool PErrorSpecified
    {
        get
        {
            return this.PError.Count > 0;
        }
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pInvalidator")]
    public List<string> PInvalidator
    {
        get
        {
            return _pInvalidator;
        }
        private set
        {
            _pInvalidator = value;
        }
    }

    [XmlIgnoreAttribute]
    public bool PInvalidatorSpecified
    {
        get
        {
            return this.PInvalidator.Count > 0;
        }
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pIsImplemented")]
    public string PIsImplemented
    {
        get;
        set;
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pSelected")]
    public List<string> PSelected
    {
        get
        {
            return _pSelected;
        }
        private set
        {
            _pSelected = value;
        }
    }

    [XmlIgnoreAttribute]
    public bool PSelectedSpecified
    {
        get
        {
            return this.PSelected.Count > 0;
        }
    }

    [XmlIgnoreAttribute]
    public bool ValueSpecified
    {
        get;
        set;
    }
}

[System.Serializable()]
[System.Xml.Serialization.XmlTypeAttribute("CategoryType", Namespace = "http://www.genicam.org/GenApi/Version_1_1")]
[Description("Contins references to features which are exposed to the user via API or GUI. Can be nested in any depth.")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Diagnostics.DebuggerDisplayAttribute("{Name}")]
public class CategoryType : INodeElementTemplate2, INodeElementTemplate, INodeAttributeTemplate2, INodeAttributeTemplate
{

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private NameSpaceT _nameSpace;

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private List<string> _pError;
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private List<string> _pFeature;
    
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private List<string> _pInvalidator;

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private VisibilityT _visibility;

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private AccessT _imposedAccessMode = AccessT.Rw;

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private YesNoT _isDeprecated = YesNoT.No;
    
    public CategoryType()
    {
        _pError = new List<string>();
        _pInvalidator = new List<string>();
        _pFeature = new List<string>();
    }

    [System.Xml.Serialization.XmlElementAttribute("Extension")]
    public ExtensionType Extension
    {
        get;
        set;
    }

    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.Xml.Serialization.XmlElementAttribute("ToolTip")]
    public string ToolTip
    {
        get;
        set;
    }

    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.Xml.Serialization.XmlElementAttribute("Description")]
    public string Description
    {
        get;
        set;
    }

    [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
    [System.Xml.Serialization.XmlElementAttribute("DisplayName")]
    public string DisplayName
    {
        get;
        set;
    }

    [System.ComponentModel.DefaultValueAttribute(VisibilityT.Beginner)]
    [System.Xml.Serialization.XmlElementAttribute("Visibility")]
    public VisibilityT Visibility
    {
        get
        {
            return _visibility;
        }
        set
        {
            _visibility = value;
        }
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("http://.+")]
    [System.Xml.Serialization.XmlElementAttribute("DocuURL")]
    public string DocuUrl
    {
        get;
        set;
    }

    [System.ComponentModel.DefaultValueAttribute(YesNoT.No)]
    [System.Xml.Serialization.XmlElementAttribute("IsDeprecated")]
    public YesNoT IsDeprecated
    {
        get
        {
            return _isDeprecated;
        }
        set
        {
            _isDeprecated = value;
        }
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("([0-9A-Fa-f][0-9A-Fa-f])+")]
    [System.Xml.Serialization.XmlElementAttribute("EventID")]
    public string EventId
    {
        get;
        set;
    }

    [System.Xml.Serialization.XmlAttributeAttribute("ExposeStatic")]
    public YesNoT ExposeStatic
    {
        get;
        set;
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ExposeStaticSpecified
    {
        get;
        set;
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pIsAvailable")]
    public string PIsAvailable
    {
        get;
        set;
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pIsLocked")]
    public string PIsLocked
    {
        get;
        set;
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pBlockPolling")]
    public string PBlockPolling
    {
        get;
        set;
    }

    [System.ComponentModel.DefaultValueAttribute(AccessT.Rw)]
    [System.Xml.Serialization.XmlElementAttribute("ImposedAccessMode")]
    public AccessT ImposedAccessMode
    {
        get
        {
            return _imposedAccessMode;
        }
        set
        {
            _imposedAccessMode = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute("MergePriority")]
    public MergePriorityT MergePriority
    {
        get;
        set;
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool MergePrioritySpecified
    {
        get;
        set;
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.ComponentModel.DataAnnotations.RequiredAttribute()]
    [System.Xml.Serialization.XmlAttributeAttribute("Name")]
    public string Name
    {
        get;
        set;
    }

    [System.ComponentModel.DefaultValueAttribute(NameSpaceT.Custom)]
    [System.Xml.Serialization.XmlAttributeAttribute("NameSpace")]
    public NameSpaceT NameSpace
    {
        get
        {
            return _nameSpace;
        }
        set
        {
            _nameSpace = value;
        }
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pError")]
    public List<string> PError
    {
        get
        {
            return _pError;
        }
        private set
        {
            _pError = value;
        }
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pAlias")]
    public string PAlias
    {
        get;
        set;
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pCastAlias")]
    public string PCastAlias
    {
        get;
        set;
    }

    [XmlIgnoreAttribute]
    public bool PErrorSpecified
    {
        get
        {
            return this.PError.Count > 0;
        }
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pInvalidator")]
    public List<string> PInvalidator
    {
        get
        {
            return _pInvalidator;
        }
        private set
        {
            _pInvalidator = value;
        }
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pFeature")]
    public List<string> PFeature
    {
        get
        {
            return _pFeature;
        }
        private set
        {
            _pFeature = value;
        }
    }

    [XmlIgnoreAttribute]
    public bool PFeatureSpecified
    {
        get
        {
            return this.PFeature.Count > 0;
        }
    }

    [XmlIgnoreAttribute]
    public bool PInvalidatorSpecified
    {
        get
        {
            return this.PInvalidator.Count > 0;
        }
    }

    [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
    [System.Xml.Serialization.XmlElementAttribute("pIsImplemented")]
    public string PIsImplemented
    {
        get;
        set;
    }
}
