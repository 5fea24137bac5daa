namespace MelraLin.Video.GenICam.GenApi1
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FloatRegType", Namespace="http://www.genicam.org/GenApi/Version_1_0")]
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class FloatRegType : GenICam.GenApi.IFloatRegType, GenICam.GenApi.INodeAttributeTemplate, GenICam.GenApi.INodeElementTemplate, GenICam.GenApi.ITypeEx, GenICam.GenApi.INodeInvalidators, IRegisterElementTemplate1, GenICam.GenApi.IRegisterElementTemplate
    {

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.AccessT _accessMode;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<string> _address;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.CachingModeT _cachable;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.EndianessT _endianess;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<SwissKnifeType> _intSwissKnife;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.NameSpaceT _nameSpace;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<string> _pAddress;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<RegisterElementTemplatePIndex> _pIndex;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<string> _pInvalidator;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.VisibilityT _visibility;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.AccessT _imposedAccessMode = MelraLin.Video.GenICam.GenApi.AccessT.Rw;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.YesNoT _streamable = MelraLin.Video.GenICam.GenApi.YesNoT.No;

        public FloatRegType()
        {
            this._address = new System.Collections.Generic.List<string>();
            this._intSwissKnife = new System.Collections.Generic.List<SwissKnifeType>();
            this._pAddress = new System.Collections.Generic.List<string>();
            this._pIndex = new System.Collections.Generic.List<RegisterElementTemplatePIndex>();
            this._pInvalidator = new System.Collections.Generic.List<string>();
        }

        [System.Xml.Serialization.XmlElementAttribute("Length")]
        public string Length { get; set; }

        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pLength")]
        public string PLength { get; set; }

        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("AccessMode")]
        public MelraLin.Video.GenICam.GenApi.AccessT AccessMode
        {
            get
            {
                return this._accessMode;
            }
            set
            {
                this._accessMode = value;
            }
        }

        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pAlias")]
        public string PAlias { get; set; }

        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.YesNoT.No)]
        [System.Xml.Serialization.XmlElementAttribute("Streamable")]
        public MelraLin.Video.GenICam.GenApi.YesNoT Streamable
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

        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        [System.Xml.Serialization.XmlElementAttribute("Address")]
        public System.Collections.Generic.List<string> Address
        {
            get
            {
                return this._address;
            }
            private set
            {
                this._address = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AddressSpecified
        {
            get
            {
                return this.Address.Count != 0;
            }
        }

        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("pPort")]
        public string PPort { get; set; }

        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.CachingModeT.WriteThrough)]
        [System.Xml.Serialization.XmlElementAttribute("Cachable")]
        public MelraLin.Video.GenICam.GenApi.CachingModeT Cachable
        {
            get
            {
                return this._cachable;
            }
            set
            {
                this._cachable = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Extension")]
        public MelraLin.Video.GenICam.GenApi.ExtensionType Extension { get; set; }

        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.Xml.Serialization.XmlElementAttribute("ToolTip")]
        public string ToolTip { get; set; }

        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.Xml.Serialization.XmlElementAttribute("Description")]
        public string Description { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("DisplayName")]
        public string DisplayName { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("PollingTime")]
        public string PollingTime { get; set; }

        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pInvalidator")]
        public System.Collections.Generic.List<string> PInvalidator
        {
            get
            {
                return this._pInvalidator;
            }
            private set
            {
                this._pInvalidator = value;
            }
        }

        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("Endianess")]
        public MelraLin.Video.GenICam.GenApi.EndianessT Endianess
        {
            get
            {
                return this._endianess;
            }
            set
            {
                this._endianess = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.VisibilityT.Beginner)]
        [System.Xml.Serialization.XmlElementAttribute("Visibility")]
        public MelraLin.Video.GenICam.GenApi.VisibilityT Visibility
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
        public string EventId { get; set; }

        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pIsAvailable")]
        public string PIsAvailable { get; set; }

        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pIsLocked")]
        public string PIsLocked { get; set; }

        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.AccessT.Rw)]
        [System.Xml.Serialization.XmlElementAttribute("ImposedAccessMode")]
        public MelraLin.Video.GenICam.GenApi.AccessT ImposedAccessMode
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

        [System.Xml.Serialization.XmlElementAttribute("IntSwissKnife")]
        public System.Collections.Generic.List<SwissKnifeType> IntSwissKnife
        {
            get
            {
                return this._intSwissKnife;
            }
            private set
            {
                this._intSwissKnife = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntSwissKnifeSpecified
        {
            get
            {
                return this.IntSwissKnife.Count != 0;
            }
        }

        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pAddress")]
        public System.Collections.Generic.List<string> PAddress
        {
            get
            {
                return this._pAddress;
            }
            private set
            {
                this._pAddress = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("pIndex")]
        public System.Collections.Generic.List<RegisterElementTemplatePIndex> PIndex
        {
            get
            {
                return this._pIndex;
            }
            private set
            {
                this._pIndex = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("MergePriority")]
        public MelraLin.Video.GenICam.GenApi.MergePriorityT MergePriority { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MergePrioritySpecified { get; set; }

        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        public string Name { get; set; }

        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.NameSpaceT.Custom)]
        [System.Xml.Serialization.XmlAttributeAttribute("NameSpace")]
        public MelraLin.Video.GenICam.GenApi.NameSpaceT NameSpace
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
        public bool PAddressSpecified
        {
            get
            {
                return this.PAddress.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PIndexSpecified
        {
            get
            {
                return this.PIndex.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PInvalidatorSpecified
        {
            get
            {
                return this.PInvalidator.Count != 0;
            }
        }

        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pIsImplemented")]
        public string PIsImplemented { get; set; }

        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.Xml.Serialization.XmlElementAttribute("Unit")]
        public string Unit { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Representation")]
        public RepresentationT Representation { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RepresentationSpecified { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FloatType", Namespace="http://www.genicam.org/GenApi/Version_1_0")]
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class FloatType : GenICam.GenApi.IFloatType, GenICam.GenApi.INodeElementTemplate, GenICam.GenApi.INodeAttributeTemplate, GenICam.GenApi.IValueType, GenICam.GenApi.ITypeEx
    {

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.NameSpaceT _nameSpace;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.VisibilityT _visibility;

        [System.Xml.Serialization.XmlElementAttribute("Extension")]
        public MelraLin.Video.GenICam.GenApi.ExtensionType Extension { get; set; }

        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.Xml.Serialization.XmlElementAttribute("ToolTip")]
        public string ToolTip { get; set; }

        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.Xml.Serialization.XmlElementAttribute("Description")]
        public string Description { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("DisplayName")]
        public string DisplayName { get; set; }

        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.VisibilityT.Beginner)]
        [System.Xml.Serialization.XmlElementAttribute("Visibility")]
        public MelraLin.Video.GenICam.GenApi.VisibilityT Visibility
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
        public string EventId { get; set; }

        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pIsAvailable")]
        public string PIsAvailable { get; set; }

        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pIsLocked")]
        public string PIsLocked { get; set; }

        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.AccessT.Rw)]
        [System.Xml.Serialization.XmlElementAttribute("ImposedAccessMode")]
        public MelraLin.Video.GenICam.GenApi.AccessT ImposedAccessMode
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

        [System.Xml.Serialization.XmlElementAttribute("Min")]
        public float Min { get; set; }

        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pMin")]
        public string PMin { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Max")]
        public float Max { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxSpecified { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("MergePriority")]
        public MelraLin.Video.GenICam.GenApi.MergePriorityT MergePriority { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MergePrioritySpecified { get; set; }

        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pValue")]
        public string PValue { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Value")]
        public float Value { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MinSpecified { get; set; }

        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        public string Name { get; set; }

        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.NameSpaceT.Custom)]
        [System.Xml.Serialization.XmlAttributeAttribute("NameSpace")]
        public MelraLin.Video.GenICam.GenApi.NameSpaceT NameSpace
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
        [System.Xml.Serialization.XmlElementAttribute("pAlias")]
        public string PAlias { get; set; }

        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pIsImplemented")]
        public string PIsImplemented { get; set; }

        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pMax")]
        public string PMax { get; set; }

        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.YesNoT.No)]
        [System.Xml.Serialization.XmlElementAttribute("Streamable")]
        public MelraLin.Video.GenICam.GenApi.YesNoT Streamable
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

        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.Xml.Serialization.XmlElementAttribute("Unit")]
        public string Unit { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Representation")]
        public RepresentationT Representation { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RepresentationSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValueSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.AccessT _imposedAccessMode = MelraLin.Video.GenICam.GenApi.AccessT.Rw;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.YesNoT _streamable = MelraLin.Video.GenICam.GenApi.YesNoT.No;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("GroupType", Namespace="http://www.genicam.org/GenApi/Version_1_0")]
    public class GroupType : INodesTemplate
    {

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<NodeType> _node;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<CategoryType> _category;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<IntegerType> _integer;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<IntRegType> _intReg;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<MaskedIntRegType> _maskedIntReg;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<BooleanType> _boolean;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<CommandType> _command;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<EnumerationType> _enumeration;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<EnumEntryType> _enumEntry;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<FloatType> _float;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<FloatRegType> _floatReg;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<StringRegType> _stringReg;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<RegisterType> _register;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<ConverterType> _converter;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<IntConverterType> _intConverter;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<SwissKnifeType> _swissKnife;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<SwissKnifeType> _intSwissKnife;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<PortType> _port;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<TextDescType> _textDesc;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<IntKeyType> _intKey;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<DcamLockType> _advFeatureLock;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<SmartFeatureAdrType> _smartFeature;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<GroupType> _group;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<StructRegType> _structReg;

        [System.Xml.Serialization.XmlElementAttribute("Node")]
        public System.Collections.Generic.List<NodeType> Node
        {
            get
            {
                return this._node;
            }
            private set
            {
                this._node = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NodeSpecified
        {
            get
            {
                return this.Node.Count != 0;
            }
        }
        public GroupType()
        {
            this._node = new System.Collections.Generic.List<NodeType>();
            this._category = new System.Collections.Generic.List<CategoryType>();
            this._integer = new System.Collections.Generic.List<IntegerType>();
            this._intReg = new System.Collections.Generic.List<IntRegType>();
            this._maskedIntReg = new System.Collections.Generic.List<MaskedIntRegType>();
            this._boolean = new System.Collections.Generic.List<BooleanType>();
            this._command = new System.Collections.Generic.List<CommandType>();
            this._enumeration = new System.Collections.Generic.List<EnumerationType>();
            this._enumEntry = new System.Collections.Generic.List<EnumEntryType>();
            this._float = new System.Collections.Generic.List<FloatType>();
            this._floatReg = new System.Collections.Generic.List<FloatRegType>();
            this._stringReg = new System.Collections.Generic.List<StringRegType>();
            this._register = new System.Collections.Generic.List<RegisterType>();
            this._converter = new System.Collections.Generic.List<ConverterType>();
            this._intConverter = new System.Collections.Generic.List<IntConverterType>();
            this._swissKnife = new System.Collections.Generic.List<SwissKnifeType>();
            this._intSwissKnife = new System.Collections.Generic.List<SwissKnifeType>();
            this._port = new System.Collections.Generic.List<PortType>();
            this._textDesc = new System.Collections.Generic.List<TextDescType>();
            this._intKey = new System.Collections.Generic.List<IntKeyType>();
            this._advFeatureLock = new System.Collections.Generic.List<DcamLockType>();
            this._smartFeature = new System.Collections.Generic.List<SmartFeatureAdrType>();
            this._group = new System.Collections.Generic.List<GroupType>();
            this._structReg = new System.Collections.Generic.List<StructRegType>();
        }
        [System.Xml.Serialization.XmlElementAttribute("Category")]
        public System.Collections.Generic.List<CategoryType> Category
        {
            get
            {
                return this._category;
            }
            private set
            {
                this._category = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CategorySpecified
        {
            get
            {
                return this.Category.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Integer")]
        public System.Collections.Generic.List<IntegerType> Integer
        {
            get
            {
                return this._integer;
            }
            private set
            {
                this._integer = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntegerSpecified
        {
            get
            {
                return this.Integer.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("IntReg")]
        public System.Collections.Generic.List<IntRegType> IntReg
        {
            get
            {
                return this._intReg;
            }
            private set
            {
                this._intReg = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntRegSpecified
        {
            get
            {
                return this.IntReg.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("MaskedIntReg")]
        public System.Collections.Generic.List<MaskedIntRegType> MaskedIntReg
        {
            get
            {
                return this._maskedIntReg;
            }
            private set
            {
                this._maskedIntReg = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaskedIntRegSpecified
        {
            get
            {
                return this.MaskedIntReg.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Boolean")]
        public System.Collections.Generic.List<BooleanType> Boolean
        {
            get
            {
                return this._boolean;
            }
            private set
            {
                this._boolean = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BooleanSpecified
        {
            get
            {
                return this.Boolean.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Command")]
        public System.Collections.Generic.List<CommandType> Command
        {
            get
            {
                return this._command;
            }
            private set
            {
                this._command = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CommandSpecified
        {
            get
            {
                return this.Command.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Enumeration")]
        public System.Collections.Generic.List<EnumerationType> Enumeration
        {
            get
            {
                return this._enumeration;
            }
            private set
            {
                this._enumeration = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnumerationSpecified
        {
            get
            {
                return this.Enumeration.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("EnumEntry")]
        public System.Collections.Generic.List<EnumEntryType> EnumEntry
        {
            get
            {
                return this._enumEntry;
            }
            private set
            {
                this._enumEntry = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnumEntrySpecified
        {
            get
            {
                return this.EnumEntry.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Float")]
        public System.Collections.Generic.List<FloatType> Float
        {
            get
            {
                return this._float;
            }
            private set
            {
                this._float = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FloatSpecified
        {
            get
            {
                return this.Float.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("FloatReg")]
        public System.Collections.Generic.List<FloatRegType> FloatReg
        {
            get
            {
                return this._floatReg;
            }
            private set
            {
                this._floatReg = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FloatRegSpecified
        {
            get
            {
                return this.FloatReg.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("StringReg")]
        public System.Collections.Generic.List<StringRegType> StringReg
        {
            get
            {
                return this._stringReg;
            }
            private set
            {
                this._stringReg = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StringRegSpecified
        {
            get
            {
                return this.StringReg.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Register")]
        public System.Collections.Generic.List<RegisterType> Register
        {
            get
            {
                return this._register;
            }
            private set
            {
                this._register = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RegisterSpecified
        {
            get
            {
                return this.Register.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Converter")]
        public System.Collections.Generic.List<ConverterType> Converter
        {
            get
            {
                return this._converter;
            }
            private set
            {
                this._converter = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ConverterSpecified
        {
            get
            {
                return this.Converter.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("IntConverter")]
        public System.Collections.Generic.List<IntConverterType> IntConverter
        {
            get
            {
                return this._intConverter;
            }
            private set
            {
                this._intConverter = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntConverterSpecified
        {
            get
            {
                return this.IntConverter.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("SwissKnife")]
        public System.Collections.Generic.List<SwissKnifeType> SwissKnife
        {
            get
            {
                return this._swissKnife;
            }
            private set
            {
                this._swissKnife = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SwissKnifeSpecified
        {
            get
            {
                return this.SwissKnife.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("IntSwissKnife")]
        public System.Collections.Generic.List<SwissKnifeType> IntSwissKnife
        {
            get
            {
                return this._intSwissKnife;
            }
            private set
            {
                this._intSwissKnife = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntSwissKnifeSpecified
        {
            get
            {
                return this.IntSwissKnife.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Port")]
        public System.Collections.Generic.List<PortType> Port
        {
            get
            {
                return this._port;
            }
            private set
            {
                this._port = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PortSpecified
        {
            get
            {
                return this.Port.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("TextDesc")]
        public System.Collections.Generic.List<TextDescType> TextDesc
        {
            get
            {
                return this._textDesc;
            }
            private set
            {
                this._textDesc = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TextDescSpecified
        {
            get
            {
                return this.TextDesc.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("IntKey")]
        public System.Collections.Generic.List<IntKeyType> IntKey
        {
            get
            {
                return this._intKey;
            }
            private set
            {
                this._intKey = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntKeySpecified
        {
            get
            {
                return this.IntKey.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("AdvFeatureLock")]
        public System.Collections.Generic.List<DcamLockType> AdvFeatureLock
        {
            get
            {
                return this._advFeatureLock;
            }
            private set
            {
                this._advFeatureLock = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AdvFeatureLockSpecified
        {
            get
            {
                return this.AdvFeatureLock.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("SmartFeature")]
        public System.Collections.Generic.List<SmartFeatureAdrType> SmartFeature
        {
            get
            {
                return this._smartFeature;
            }
            private set
            {
                this._smartFeature = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SmartFeatureSpecified
        {
            get
            {
                return this.SmartFeature.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Group")]
        public System.Collections.Generic.List<GroupType> Group
        {
            get
            {
                return this._group;
            }
            private set
            {
                this._group = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GroupSpecified
        {
            get
            {
                return this.Group.Count != 0;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("StructReg")]
        public System.Collections.Generic.List<StructRegType> StructReg
        {
            get
            {
                return this._structReg;
            }
            private set
            {
                this._structReg = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StructRegSpecified
        {
            get
            {
                return this.StructReg.Count != 0;
            }
        }

        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute("Comment")]
        public string Comment { get; set; }
    }
}
