namespace MelraLin.Video.GenICam.GenApi1
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Xml.Serialization;
    using System.Collections.Generic;
    using MelraLin.Video.GenICam.GenApi;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("SmartFeatureAdrType", Namespace="http://www.genicam.org/GenApi/Version_1_0")]
    [System.Diagnostics.DebuggerDisplayAttribute("{Name}")]
    public class SmartFeatureAdrType : INodeAttributeTemplate
    {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private List<string> _address;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private List<SwissKnifeType> _intSwissKnife;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private NameSpaceT _nameSpace;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private List<string> _pAddress;
        
        public SmartFeatureAdrType()
        {
            this._address = new List<string>();
            this._intSwissKnife = new List<SwissKnifeType>();
            this._pAddress = new List<string>();
        }
        
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("FeatureID")]
        public string FeatureId
        {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        [System.Xml.Serialization.XmlElementAttribute("Address")]
        public  List<string> Address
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
                return (this.Address.Count != 0);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("IntSwissKnife")]
        public  List<SwissKnifeType> IntSwissKnife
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
                return (this.IntSwissKnife.Count != 0);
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
                return this._nameSpace;
            }
            set
            {
                this._nameSpace = value;
            }
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pAddress")]
        public  List<string> PAddress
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
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PAddressSpecified
        {
            get
            {
                return (this.PAddress.Count != 0);
            }
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("pPort")]
        public string PPort
        {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pIsImplemented")]
        public string PIsImplemented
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
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("StringRegType", Namespace="http://www.genicam.org/GenApi/Version_1_0")]
    [System.Diagnostics.DebuggerDisplayAttribute("{Name}")]
    public class StringRegType : IStringRegType, IRegisterElementTemplate, INodeElementTemplate, INodeInvalidators, INodeAttributeTemplate, ITypeEx, IRegisterElementTemplate1
    {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private AccessT _accessMode;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private List<string> _address;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private CachingModeT _cachable;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private List<SwissKnifeType> _intSwissKnife;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private NameSpaceT _nameSpace;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private List<string> _pAddress;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private List<RegisterElementTemplatePIndex> _pIndex;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private List<string> _pInvalidator;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private VisibilityT _visibility;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private AccessT _imposedAccessMode = AccessT.Rw;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private YesNoT _streamable = YesNoT.No;
        
        public StringRegType()
        {
            this._address = new List<string>();
            this._intSwissKnife = new List<SwissKnifeType>();
            this._pAddress = new List<string>();
            this._pIndex = new List<RegisterElementTemplatePIndex>();
            this._pInvalidator = new List<string>();
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Length")]
        public string Length
        {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pLength")]
        public string PLength
        {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("AccessMode")]
        public  AccessT AccessMode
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
        public string PAlias
        {
            get;
            set;
        }
        
        [System.ComponentModel.DefaultValueAttribute(YesNoT.No)]
        [System.Xml.Serialization.XmlElementAttribute("Streamable")]
        public  YesNoT Streamable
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
        public List<string> Address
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
                return (this.Address.Count != 0);
            }
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("pPort")]
        public string PPort
        {
            get;
            set;
        }
        
        [System.ComponentModel.DefaultValueAttribute(CachingModeT.WriteThrough)]
        [System.Xml.Serialization.XmlElementAttribute("Cachable")]
        public  CachingModeT Cachable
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
        
        [System.Xml.Serialization.XmlElementAttribute("DisplayName")]
        public string DisplayName
        {
            get;
            set;
        }
        
        [System.ComponentModel.DefaultValueAttribute(VisibilityT.Beginner)]
        [System.Xml.Serialization.XmlElementAttribute("Visibility")]
        public  VisibilityT Visibility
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
        public string EventId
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
        
        [System.ComponentModel.DefaultValueAttribute(AccessT.Rw)]
        [System.Xml.Serialization.XmlElementAttribute("ImposedAccessMode")]
        public  AccessT ImposedAccessMode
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
        public  List<SwissKnifeType> IntSwissKnife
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
                return (this.IntSwissKnife.Count != 0);
            }
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pAddress")]
        public  List<string> PAddress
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
        public  List<RegisterElementTemplatePIndex> PIndex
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
        public  NameSpaceT NameSpace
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
                return (this.PAddress.Count != 0);
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PIndexSpecified
        {
            get
            {
                return (this.PIndex.Count != 0);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PollingTime")]
        public string PollingTime
        {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pInvalidator")]
        public  List<string> PInvalidator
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
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PInvalidatorSpecified
        {
            get
            {
                return (this.PInvalidator.Count != 0);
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("StructEntryType", Namespace="http://www.genicam.org/GenApi/Version_1_0")]
    [System.Diagnostics.DebuggerDisplayAttribute("{Name}")]
    public class StructEntryType : IStructEntryType, INodeAttributeTemplate
    {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private CachingModeT _cachable;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private NameSpaceT _nameSpace;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private List<string> _pInvalidator;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private List<string> _pSelected;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private VisibilityT _visibility;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private SignT _sign = SignT.Unsigned;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private YesNoT _streamable = YesNoT.No;
        
        public StructEntryType()
        {
            this._pInvalidator = new List<string>();
            this._pSelected = new List<string>();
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
        [System.Xml.Serialization.XmlElementAttribute("pInvalidator")]
        public  List<string> PInvalidator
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
        
        [System.Xml.Serialization.XmlElementAttribute("AccessMode")]
        public AccessT AccessMode
        {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AccessModeSpecified
        {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PollingTime")]
        public string PollingTime
        {
            get;
            set;
        }
        
        [System.ComponentModel.DefaultValueAttribute(YesNoT.No)]
        [System.Xml.Serialization.XmlElementAttribute("Streamable")]
        public  YesNoT Streamable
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
        
        [System.Xml.Serialization.XmlElementAttribute("Bit")]
        public string Bit
        {
            get;
            set;
        }
        
        [System.ComponentModel.DefaultValueAttribute(CachingModeT.WriteThrough)]
        [System.Xml.Serialization.XmlElementAttribute("Cachable")]
        public  CachingModeT Cachable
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
        
        [System.Xml.Serialization.XmlElementAttribute("DisplayName")]
        public string DisplayName
        {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("LSB")]
        public string Lsb
        {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("MergePriority")]
        public  MergePriorityT MergePriority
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
        
        [System.Xml.Serialization.XmlElementAttribute("MSB")]
        public string Msb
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
        public  NameSpaceT NameSpace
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
        public bool PInvalidatorSpecified
        {
            get
            {
                return (this.PInvalidator.Count != 0);
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(VisibilityT.Beginner)]
        [System.Xml.Serialization.XmlElementAttribute("Visibility")]
        public  VisibilityT Visibility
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
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pIsImplemented")]
        public string PIsImplemented
        {
            get;
            set;
        }
        
        [System.ComponentModel.DefaultValueAttribute(SignT.Unsigned)]
        [System.Xml.Serialization.XmlElementAttribute("Sign")]
        public  SignT Sign
        {
            get
            {
                return this._sign;
            }
            set
            {
                this._sign = value;
            }
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pSelected")]
        public  List<string> PSelected
        {
            get
            {
                return this._pSelected;
            }
            private set
            {
                this._pSelected = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PSelectedSpecified
        {
            get
            {
                return (this.PSelected.Count != 0);
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("StructRegType", Namespace="http://www.genicam.org/GenApi/Version_1_0")]
    [System.Diagnostics.DebuggerDisplayAttribute("{Comment}")]
    public class StructRegType : IStructRegType, IRegisterElementTemplate, INodeElementTemplate, INodeInvalidators, IRegisterElementTemplate1
    {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private AccessT _accessMode;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private List<string> _address;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private CachingModeT _cachable;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private EndianessT _endianess;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private List<SwissKnifeType> _intSwissKnife;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private List<string> _pAddress;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private List<RegisterElementTemplatePIndex> _pIndex;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private List<string> _pInvalidator;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private List<StructEntryType> _structEntry;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private VisibilityT _visibility;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private AccessT _imposedAccessMode = AccessT.Rw;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private YesNoT _streamable = YesNoT.No;
        
        public StructRegType()
        {
            this._address = new List<string>();
            this._intSwissKnife = new List<SwissKnifeType>();
            this._pAddress = new List<string>();
            this._pIndex = new List<RegisterElementTemplatePIndex>();
            this._pInvalidator = new List<string>();
            this._structEntry = new List<StructEntryType>();
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Length")]
        public string Length
        {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pLength")]
        public string PLength
        {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("AccessMode")]
        public  AccessT AccessMode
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
        public string PAlias
        {
            get;
            set;
        }
        
        [System.ComponentModel.DefaultValueAttribute(YesNoT.No)]
        [System.Xml.Serialization.XmlElementAttribute("Streamable")]
        public  YesNoT Streamable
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
        public List<string> Address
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
                return (this.Address.Count != 0);
            }
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("pPort")]
        public string PPort
        {
            get;
            set;
        }
        
        [System.ComponentModel.DefaultValueAttribute(CachingModeT.WriteThrough)]
        [System.Xml.Serialization.XmlElementAttribute("Cachable")]
        public  CachingModeT Cachable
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
        
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute("Comment")]
        public string Comment
        {
            get;
            set;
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
        
        [System.Xml.Serialization.XmlElementAttribute("DisplayName")]
        public string DisplayName
        {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PollingTime")]
        public string PollingTime
        {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pInvalidator")]
        public  List<string> PInvalidator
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
        public  EndianessT Endianess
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
        
        [System.ComponentModel.DefaultValueAttribute(VisibilityT.Beginner)]
        [System.Xml.Serialization.XmlElementAttribute("Visibility")]
        public  VisibilityT Visibility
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
        public string EventId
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
        
        [System.ComponentModel.DefaultValueAttribute(AccessT.Rw)]
        [System.Xml.Serialization.XmlElementAttribute("ImposedAccessMode")]
        public  AccessT ImposedAccessMode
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
        public  List<SwissKnifeType> IntSwissKnife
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
                return (this.IntSwissKnife.Count != 0);
            }
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pAddress")]
        public  List<string> PAddress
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
        public  List<RegisterElementTemplatePIndex> PIndex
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
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PAddressSpecified
        {
            get
            {
                return (this.PAddress.Count != 0);
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PIndexSpecified
        {
            get
            {
                return (this.PIndex.Count != 0);
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PInvalidatorSpecified
        {
            get
            {
                return (this.PInvalidator.Count != 0);
            }
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pIsImplemented")]
        public string PIsImplemented
        {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("StructEntry")]
        public  List<StructEntryType> StructEntry
        {
            get
            {
                return this._structEntry;
            }
            private set
            {
                this._structEntry = value;
            }
        }
    }
}
