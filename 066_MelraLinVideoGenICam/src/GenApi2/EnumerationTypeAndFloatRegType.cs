namespace MelraLin.Video.GenICam.GenApi2 {
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Diagnostics;
    using System.Linq;
    using System.Xml.Serialization;
    using System;
    using MelraLin.Video.GenICam.GenApi;
    

    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("EnumerationType", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    [Description("Enumeration mapping to an Integer.")]
    [DebuggerDisplayAttribute("{Name}")]
    public class EnumerationType : IEnumerationType, INodeElementTemplate, INodeAttributeTemplate, ITypeEx, INodeElementTemplate2, INodeAttributeTemplate2 {
        
        [XmlIgnore]
        private YesNoT _isDeprecated = YesNoT.No;
        
        [XmlIgnore]
        private YesNoT _streamable = YesNoT.No;
        
        [XmlIgnore]
        private List<EnumEntryType> _enumEntry;
        
        [XmlIgnore]
        private AccessT _imposedAccessMode = AccessT.Rw;
        
        [XmlIgnore]
        private NameSpaceT _nameSpace;
        
        [XmlIgnore]
        private List<string> _pError;
        
        [XmlIgnore]
        private List<string> _pInvalidator;
        
        [XmlIgnore]
        private List<string> _pSelected;
        
        [XmlIgnore]
        private VisibilityT _visibility;
        
        public EnumerationType() {
            this._pError = new List<string>();
            this._pInvalidator = new List<string>();
            this._enumEntry = new List<EnumEntryType>();
            this._pSelected = new List<string>();
        }
        
        [XmlElementAttribute("Extension")]
        public ExtensionType Extension {
            get;
            set;
        }
        
        [XmlElementAttribute("ToolTip")]
        [MinLength(1)]
        public string ToolTip {
            get;
            set;
        }
        
        [XmlElementAttribute("Description")]
        [MinLength(1)]
        public string Description {
            get;
            set;
        }
        
        [XmlElementAttribute("DisplayName")]
        [MinLength(1)]
        public string DisplayName {
            get;
            set;
        }
        
        [DefaultValueAttribute(VisibilityT.Beginner)]
        [XmlElementAttribute("Visibility")]
        public VisibilityT Visibility {
            get {
                return this._visibility;
            }
            set {
                this._visibility = value;
            }
        }
        
        [XmlElementAttribute("DocuURL")]
        [RegularExpression("http://.+")]
        public string DocuUrl {
            get;
            set;
        }
        
        [XmlElementAttribute("pInvalidator")]
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PInvalidator {
            get {
                return this._pInvalidator;
            }
            private set {
                this._pInvalidator = value;
            }
        }
        
        [DefaultValueAttribute(YesNoT.No)]
        [XmlElementAttribute("Streamable")]
        public YesNoT Streamable {
            get {
                return this._streamable;
            }
            set {
                this._streamable = value;
            }
        }
        
        [XmlElementAttribute("EnumEntry")]
        [Required]
        public List<EnumEntryType> EnumEntry {
            get {
                return this._enumEntry;
            }
            private set {
                this._enumEntry = value;
            }
        }
        [XmlIgnore]
        public List<IEnumEntryType> Entries => EnumEntry.Select(v => (IEnumEntryType)v).ToList();
        
        [DefaultValueAttribute(YesNoT.No)]
        [XmlElementAttribute("IsDeprecated")]
        public YesNoT IsDeprecated {
            get {
                return this._isDeprecated;
            }
            set {
                this._isDeprecated = value;
            }
        }
        
        [XmlElementAttribute("EventID")]
        [RegularExpression("([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string EventId {
            get;
            set;
        }
        
        [XmlAttributeAttribute("ExposeStatic")]
        public YesNoT ExposeStatic {
            get;
            set;
        }
        
        [XmlIgnore()]
        public bool ExposeStaticSpecified {
            get;
            set;
        }
        
        [XmlElementAttribute("pIsAvailable")]
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsAvailable {
            get;
            set;
        }
        
        [XmlElementAttribute("pIsLocked")]
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsLocked {
            get;
            set;
        }
        
        [XmlElementAttribute("pBlockPolling")]
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PBlockPolling {
            get;
            set;
        }
        
        [DefaultValueAttribute(AccessT.Rw)]
        [XmlElementAttribute("ImposedAccessMode")]
        public AccessT ImposedAccessMode {
            get {
                return this._imposedAccessMode;
            }
            set {
                this._imposedAccessMode = value;
            }
        }
        
        [XmlAttributeAttribute("MergePriority")]
        public MergePriorityT MergePriority {
            get;
            set;
        }
        
        [XmlIgnore()]
        public bool MergePrioritySpecified {
            get;
            set;
        }

        [XmlAttributeAttribute("Name")]
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [Required]
        public string Name {
            get;
            set;
        }
        
        [DefaultValueAttribute(NameSpaceT.Custom)]
        [XmlAttributeAttribute("NameSpace")]
        public NameSpaceT NameSpace {
            get {
                return this._nameSpace;
            }
            set {
                this._nameSpace = value;
            }
        }
        
        [XmlElementAttribute("pError")]
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PError {
            get {
                return this._pError;
            }
            private set {
                this._pError = value;
            }
        }
        
        [XmlElementAttribute("pAlias")]
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PAlias {
            get;
            set;
        }
        
        [XmlElementAttribute("pCastAlias")]
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PCastAlias {
            get;
            set;
        }
        
        [XmlIgnore()]
        public bool PErrorSpecified => this.PError.Count != 0;
        
        [XmlIgnore()]
        public bool PInvalidatorSpecified => this.PInvalidator.Count != 0;
        
        [XmlElementAttribute("pIsImplemented")]
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsImplemented {
            get;
            set;
        }
        
        [XmlElementAttribute("Value")]
        [RegularExpression("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        public string Value {
            get;
            set;
        }
        
        [XmlElementAttribute("pValue")]
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PValue {
            get;
            set;
        }
        
        [XmlElementAttribute("pSelected")]
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PSelected {
            get {
                return this._pSelected;
            }
            private set {
                this._pSelected = value;
            }
        }
        
        [XmlElementAttribute("PollingTime")]
        [RegularExpression("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        public string PollingTime {
            get;
            set;
        }
        
        [XmlIgnore()]
        public bool PSelectedSpecified => this.PSelected.Count != 0;
    }
    
    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [SerializableAttribute()]
    [Description("Maps to a Float register.")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("FloatRegType", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    [DebuggerDisplayAttribute("{Name}")]
    public class FloatRegType : IFloatRegType, INodeAttributeTemplate, INodeElementTemplate, ITypeEx, INodeInvalidators, IRegisterElementTemplate2, IRegisterElementTemplate, INodeAttributeTemplate2 {
        
        [XmlIgnore]
        private AccessT _accessMode;
        
        [XmlIgnore]
        private CachingModeT _cachable;
        
        [XmlIgnore]
        private EndianessT _endianess;
        
        [XmlIgnore]
        private YesNoT _isDeprecated = YesNoT.No;
        
        [XmlIgnore]
        private YesNoT _streamable = YesNoT.No;
        
        [XmlIgnore]
        private List<string> _address;
        
        [XmlIgnore]
        private List<IntSwissKnifeType> _intSwissKnife;
        
        [XmlIgnore]
        private AccessT _imposedAccessMode = AccessT.Rw;
        
        [XmlIgnore]
        private NameSpaceT _nameSpace;
        
        [XmlIgnore]
        private List<string> _pAddress;
        
        [XmlIgnore]
        private List<string> _pError;
        
        [XmlIgnore]
        private List<PIndexType> _pIndex;
        
        [XmlIgnore]
        private List<string> _pInvalidator;

        [XmlIgnore]
        private VisibilityT _visibility;
        
        public FloatRegType() {
            this._pError = new List<string>();
            this._address = new List<string>();
            this._intSwissKnife = new List<IntSwissKnifeType>();
            this._pAddress = new List<string>();
            this._pIndex = new List<PIndexType>();
            this._pInvalidator = new List<string>();
        }
        
        [XmlElementAttribute("Length")]
        [RegularExpression("(0[xX][0-9A-Fa-f]+)|[1-9][0-9]*")]
        public string Length {
            get;
            set;
        }
        
        [XmlElementAttribute("pLength")]
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PLength {
            get;
            set;
        }
        
        [XmlElementAttribute("AccessMode")]
        [Required()]
        public AccessT AccessMode {
            get {
                return this._accessMode;
            }
            set {
                this._accessMode = value;
            }
        }
        
        [XmlElementAttribute("pCastAlias")]
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PCastAlias {
            get;
            set;
        }
        
        [DefaultValueAttribute(YesNoT.No)]
        [XmlElementAttribute("Streamable")]
        public YesNoT Streamable {
            get {
                return this._streamable;
            }
            set {
                this._streamable = value;
            }
        }
        
        [XmlElementAttribute("Address")]
        [RegularExpression("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        public List<string> Address {
            get {
                return this._address;
            }
            private set {
                this._address = value;
            }
        }
        
        [XmlIgnore()]
        public bool AddressSpecified => this.Address.Count != 0;
        
        [XmlElementAttribute("pPort")]
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [Required()]
        public string PPort {
            get;
            set;
        }
        
        [DefaultValueAttribute(CachingModeT.WriteThrough)]
        [XmlElementAttribute("Cachable")]
        public CachingModeT Cachable {
            get {
                return this._cachable;
            }
            set {
                this._cachable = value;
            }
        }
        
        [XmlElementAttribute("Extension")]
        public ExtensionType Extension {
            get;
            set;
        }
        [XmlElementAttribute("ToolTip")]
        [MinLength(1)]
        public string ToolTip {
            get;
            set;
        }
        [XmlElementAttribute("Description")]
        [MinLength(1)]
        public string Description {
            get;
            set;
        }
        [XmlElementAttribute("DisplayName")]
        [MinLength(1)]
        public string DisplayName {
            get;
            set;
        }
        
        [XmlElementAttribute("Endianess")]
        [Required()]
        public EndianessT Endianess {
            get {
                return this._endianess;
            }
            set {
                this._endianess = value;
            }
        }
        
        [XmlElementAttribute("Unit")]
        [MinLength(1)]
        public string Unit {
            get;
            set;
        }
        
        [XmlElementAttribute("Representation")]
        public FloatRepresentationT Representation {
            get;
            set;
        }
        
        [XmlElementAttribute("DisplayNotation")]
        public DisplayNotationT DisplayNotation {
            get;
            set;
        }
        
        [XmlIgnore()]
        public bool DisplayNotationSpecified {
            get;
            set;
        }
        
        [XmlElementAttribute("DisplayPrecision")]
        [RegularExpression("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        public string DisplayPrecision {
            get;
            set;
        }
        [DefaultValueAttribute(VisibilityT.Beginner)]
        [XmlElementAttribute("Visibility")]
        public VisibilityT Visibility {
            get {
                return this._visibility;
            }
            set {
                this._visibility = value;
            }
        }
        
        [XmlElementAttribute("DocuURL")]
        [RegularExpression("http://.+")]
        public string DocuUrl {
            get;
            set;
        }
        
        [XmlElementAttribute("PollingTime")]
        [RegularExpression("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        public string PollingTime {
            get;
            set;
        }
        
        [XmlElementAttribute("pInvalidator")]
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PInvalidator {
            get {
                return this._pInvalidator;
            }
            private set {
                this._pInvalidator = value;
            }
        }
        
        [DefaultValueAttribute(YesNoT.No)]
        [XmlElementAttribute("IsDeprecated")]
        public YesNoT IsDeprecated {
            get {
                return this._isDeprecated;
            }
            set {
                this._isDeprecated = value;
            }
        }
        
        [XmlElementAttribute("EventID")]
        [RegularExpression("([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string EventId {
            get;
            set;
        }
        
        [XmlAttributeAttribute("ExposeStatic")]
        public YesNoT ExposeStatic {
            get;
            set;
        }
        
        [XmlIgnore()]
        public bool ExposeStaticSpecified {
            get;
            set;
        }
        
        [XmlElementAttribute("pIsAvailable")]
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsAvailable {
            get;
            set;
        }
        
        [XmlElementAttribute("pIsLocked")]
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsLocked {
            get;
            set;
        }
        
        [XmlElementAttribute("pBlockPolling")]
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PBlockPolling {
            get;
            set;
        }
        
        [DefaultValueAttribute(AccessT.Rw)]
        [XmlElementAttribute("ImposedAccessMode")]
        public AccessT ImposedAccessMode {
            get {
                return this._imposedAccessMode;
            }
            set {
                this._imposedAccessMode = value;
            }
        }
        
        [XmlElementAttribute("IntSwissKnife")]
        public List<IntSwissKnifeType> IntSwissKnife {
            get {
                return this._intSwissKnife;
            }
            private set {
                this._intSwissKnife = value;
            }
        }
        
        [XmlIgnore()]
        public bool IntSwissKnifeSpecified => this.IntSwissKnife.Count != 0;
        
        [XmlElementAttribute("pAddress")]
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PAddress {
            get {
                return this._pAddress;
            }
            private set {
                this._pAddress = value;
            }
        }
        
        [XmlElementAttribute("pIndex")]
        public List<PIndexType> PIndex {
            get {
                return this._pIndex;
            }
            private set {
                this._pIndex = value;
            }
        }
        [XmlAttributeAttribute("MergePriority")]
        public MergePriorityT MergePriority {
            get;
            set;
        }
        
        [XmlIgnore()]
        public bool MergePrioritySpecified {
            get;
            set;
        }
        
        [XmlAttributeAttribute("Name")]
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [Required()]
        public string Name {
            get;
            set;
        }
        
        [DefaultValueAttribute(NameSpaceT.Custom)]
        [XmlAttributeAttribute("NameSpace")]
        public NameSpaceT NameSpace {
            get {
                return this._nameSpace;
            }
            set {
                this._nameSpace = value;
            }
        }
        
        [XmlIgnore()]
        public bool PAddressSpecified => this.PAddress.Count != 0;
        
        [XmlElementAttribute("pError")]
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PError {
            get {
                return this._pError;
            }
            private set {
                this._pError = value;
            }
        }
        
        [XmlElementAttribute("pAlias")]
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PAlias {
            get;
            set;
        }
        
        [XmlIgnore()]
        public bool PErrorSpecified => this.PError.Count != 0;
        
        [XmlIgnore()]
        public bool PIndexSpecified => this.PIndex.Count != 0;
        
        [XmlIgnore()]
        public bool PInvalidatorSpecified => this.PInvalidator.Count != 0;
        
        [XmlElementAttribute("pIsImplemented")]
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsImplemented {
            get;
            set;
        }

        [XmlIgnore()]
        public bool RepresentationSpecified {
            get;
            set;
        }
    }
}
