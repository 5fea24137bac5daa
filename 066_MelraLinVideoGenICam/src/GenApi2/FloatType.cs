namespace MelraLin.Video.GenICam.GenApi2
{
    using System.Collections.Generic;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Xml.Serialization;
    using MelraLin.Video.GenICam.GenApi;
    
    
    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    [DebuggerDisplay("{Name}")]
    [Description("Float node which can be used to collect Value, Min, and Max, or be used as Multip" +
        "lexer.")]
    public class FloatType : IFloatType, INodeElementTemplate, INodeAttributeTemplate, IValueType, ITypeEx, INodeElementTemplate2, INodeAttributeTemplate2
    {
        
        [XmlIgnore] private NameSpaceT _nameSpace;
        [XmlIgnore] private List<string> _pError;
        [XmlIgnore] private List<string> _pInvalidator;
        [XmlIgnore] private List<FloatTypePValueIndexed> _pValueIndexed;
        [XmlIgnore] private List<FloatTypeValueIndexed> _valueIndexed;
        [XmlIgnore] private VisibilityT _visibility;
        [XmlIgnore] private AccessT _imposedAccessMode = AccessT.Rw;
        [XmlIgnore] private YesNoT _isDeprecated = YesNoT.No;
        [XmlIgnore] private YesNoT _streamable = YesNoT.No;

        public FloatType()
        {
            _pError = new List<string>();
            _pInvalidator = new List<string>();
            _valueIndexed = new List<FloatTypeValueIndexed>();
            _pValueIndexed = new List<FloatTypePValueIndexed>();
        }
        
        [XmlElement("Extension")]
        public ExtensionType Extension { get; set; }

        [MinLength(1)]
        [XmlElement("ToolTip")]
        public string ToolTip { get; set; }
        
        [MinLength(1)]
        [XmlElement("Description")]
        public string Description { get; set; }
        
        [MinLength(1)]
        [XmlElement("DisplayName")]
        public string DisplayName { get; set; }
        
        [RegularExpression(@"[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pInc")]
        public string PInc { get; set; }
        
        [MinLength(1)]
        [XmlElement("Unit")]
        public string Unit { get; set; }
        
        [XmlElement("Representation")]
        public FloatRepresentationT Representation { get; set; }
        
        [XmlElement("DisplayNotation")]
        public DisplayNotationT DisplayNotation { get; set; }

        [XmlIgnore]
        public bool DisplayNotationSpecified { get; set; }
        
        [RegularExpression(@"(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        [XmlElement("DisplayPrecision")]
        public string DisplayPrecision { get; set; }
        
        [DefaultValue(VisibilityT.Beginner)]
        [XmlElement("Visibility")]
        public VisibilityT Visibility
        {
            get { return _visibility; }
            set { _visibility = value; }
        }
        
        [RegularExpression(@"http://.+")]
        [XmlElement("DocuURL")]
        public string DocuUrl { get; set; }
        
        [DefaultValue(YesNoT.No)]
        [XmlElement("IsDeprecated")]
        public YesNoT IsDeprecated
        {
            get { return _isDeprecated; }
            set { _isDeprecated = value; }
        }
        
        [RegularExpression(@"([0-9A-Fa-f][0-9A-Fa-f])+")]
        [XmlElement("EventID")]
        public string EventId { get; set; }
        
        [XmlAttribute("ExposeStatic")]
        public YesNoT ExposeStatic { get; set; }

        [XmlIgnore]
        public bool ExposeStaticSpecified { get; set; }
        
        [RegularExpression(@"[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pIsAvailable")]
        public string PIsAvailable { get; set; }
        
        [RegularExpression(@"[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pIsLocked")]
        public string PIsLocked { get; set; }
        
        [RegularExpression(@"[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pBlockPolling")]
        public string PBlockPolling { get; set; }
        
        [DefaultValue(AccessT.Rw)]
        [XmlElement("ImposedAccessMode")]
        public AccessT ImposedAccessMode
        {
            get { return _imposedAccessMode; }
            set { _imposedAccessMode = value; }
        }
        
        [XmlElement("Max")]
        public float Max { get; set; }
        
        [RegularExpression(@"[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pMax")]
        public string PMax { get; set; }
        
        [XmlElement("Inc")]
        public float Inc { get; set; }

        [XmlIgnore]
        public bool IncSpecified { get; set; }
        
        [XmlElement("Min")]
        public float Min { get; set; }
        
        [RegularExpression(@"[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pMin")]
        public string PMin { get; set; }

        [XmlIgnore]
        public bool MaxSpecified { get; set; }
        
        [XmlAttribute("MergePriority")]
        public MergePriorityT MergePriority { get; set; }

        [XmlIgnore]
        public bool MergePrioritySpecified { get; set; }
        
        [XmlElement("pValueIndexed")]
        public List<FloatTypePValueIndexed> PValueIndexed
        {
            get { return _pValueIndexed; }
            private set { _pValueIndexed = value; }
        }
        
        [XmlElement("ValueDefault")]
        public float ValueDefault { get; set; }
        
        [RegularExpression(@"[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pValueDefault")]
        public string PValueDefault { get; set; }

        [XmlIgnore]
        public bool MinSpecified { get; set; }
        
        [RequiredAttribute()]
        [RegularExpression(@"[A-Za-z][0-9A-Za-z_]*")]
        [XmlAttribute("Name")]
        public string Name { get; set; }
        
        [DefaultValue(NameSpaceT.Custom)]
        [XmlAttribute("NameSpace")]
        public NameSpaceT NameSpace
        {
            get { return _nameSpace; }
            set { _nameSpace = value; }
        }
        
        [RegularExpression(@"[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pError")]
        public List<string> PError
        {
            get { return _pError; }
            private set { _pError = value; }
        }
        
        [RegularExpression(@"[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pAlias")]
        public string PAlias { get; set; }
        
        [RegularExpression(@"[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pCastAlias")]
        public string PCastAlias { get; set; }
        
        [XmlIgnore]
        public bool PErrorSpecified { get { return PError.Count != 0; } }
        
        [DefaultValue(YesNoT.No)]
        [XmlElement("Streamable")]
        public YesNoT Streamable
        {
            get { return _streamable; }
            set { _streamable = value; }
        }
        
        [XmlElement("Value")]
        public float Value { get; set; }
        
        [RegularExpression(@"[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pValue")]
        public string PValue { get; set; }
        
        [RegularExpression(@"[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pIndex")]
        public string PIndex { get; set; }
        
        [RegularExpression(@"[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pInvalidator")]
        public List<string> PInvalidator
        {
            get { return _pInvalidator; }
            private set { _pInvalidator = value; }
        }
        
        [XmlIgnore]
        public bool PInvalidatorSpecified { get { return PInvalidator.Count != 0; } }
        
        [RegularExpression(@"[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pIsImplemented")]
        public string PIsImplemented { get; set; }
        
        [XmlElement("ValueIndexed")]
        public List<FloatTypeValueIndexed> ValueIndexed
        {
            get { return _valueIndexed; }
            private set { _valueIndexed = value; }
        }

        [XmlIgnore]
        public bool PValueIndexedSpecified { get { return PValueIndexed.Count != 0; } }

        [XmlIgnore]
        public bool RepresentationSpecified { get; set; }

        [XmlIgnore]
        public bool ValueDefaultSpecified { get; set; }

        [XmlIgnore]
        public bool ValueIndexedSpecified { get { return ValueIndexed.Count != 0; } }

        [XmlIgnore]
        public bool ValueSpecified { get; set; }
    }
    
    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute()]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    public class FloatTypePValueIndexed
    {
        
        [RequiredAttribute()]
        [RegularExpression(@"(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        [XmlAttribute("Index")]
        public string Index {get; set;}
        
        [RegularExpression(@"[A-Za-z][0-9A-Za-z_]*")]
        [XmlText()]
        public string Value {get; set;}
    }
    
    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [DesignerCategoryAttribute("code")]
    [DebuggerStepThroughAttribute()]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    public class FloatTypeValueIndexed
    {
        [RequiredAttribute()]
        [RegularExpression(@"(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        [XmlAttribute("Index")]
        public string Index {get; set;}
        
        [XmlText()]
        public float Value {get; set;}
    }
}
