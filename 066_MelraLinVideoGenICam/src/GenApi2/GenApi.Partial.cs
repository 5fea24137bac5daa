namespace MelraLin.Video.GenICam.GenApi2
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("Key_t", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    public class KeyT {
        
        private MelraLin.Video.GenICam.GenApi.NameSpaceT _nameSpace;
        
        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.ComponentModel.DataAnnotations.Required]
        public string Name {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("NameSpace")]
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.NameSpaceT.Custom)]
        public MelraLin.Video.GenICam.GenApi.NameSpaceT NameSpace {
            get {
                return this._nameSpace;
            }
            set {
                this._nameSpace = value;
            }
        }
        
        [System.Xml.Serialization.XmlTextAttribute()]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        public string Value {
            get;
            set;
        }
    }
    /// <summary>
    /// Maps to a subset (bit range) of a register of Integer type.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerDisplayAttribute("{Name}")]
    [System.ComponentModel.DescriptionAttribute("Maps to a subset (bit range) of a register of Integer type.")]
    [System.Xml.Serialization.XmlTypeAttribute("MaskedIntRegType", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    public class MaskedIntRegType : MelraLin.Video.GenICam.GenApi.IMaskedIntRegType, MelraLin.Video.GenICam.GenApi.INodeElementTemplate, MelraLin.Video.GenICam.GenApi.ITypeEx, MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate, MelraLin.Video.GenICam.GenApi.INodeInvalidators, INodeElementTemplate2, INodeAttributeTemplate2 {
        
        private MelraLin.Video.GenICam.GenApi.AccessT _accessMode;
        
        private System.Collections.Generic.List<string> _address;
        
        private MelraLin.Video.GenICam.GenApi.CachingModeT _cachable;

        private MelraLin.Video.GenICam.GenApi.VisibilityT _visibility;

        private MelraLin.Video.GenICam.GenApi.AccessT _imposedAccessMode = MelraLin.Video.GenICam.GenApi.AccessT.Rw;
        
        private MelraLin.Video.GenICam.GenApi.EndianessT _endianess;

        private MelraLin.Video.GenICam.GenApi.YesNoT _isDeprecated = MelraLin.Video.GenICam.GenApi.YesNoT.No;
        
        private System.Collections.Generic.List<IntSwissKnifeType> _intSwissKnife;
        
        private MelraLin.Video.GenICam.GenApi.NameSpaceT _nameSpace;
        
        private System.Collections.Generic.List<string> _pAddress;
        
        private System.Collections.Generic.List<string> _pError;
        
        private System.Collections.Generic.List<PIndexType> _pIndex;
        
        private System.Collections.Generic.List<string> _pInvalidator;
        
        private System.Collections.Generic.List<string> _pSelected;

        private MelraLin.Video.GenICam.GenApi.SignT _sign = MelraLin.Video.GenICam.GenApi.SignT.Unsigned;

        private MelraLin.Video.GenICam.GenApi.YesNoT _streamable = MelraLin.Video.GenICam.GenApi.YesNoT.No;

        public MaskedIntRegType() {
            this._pError = new System.Collections.Generic.List<string>();
            this._address = new System.Collections.Generic.List<string>();
            this._intSwissKnife = new System.Collections.Generic.List<IntSwissKnifeType>();
            this._pAddress = new System.Collections.Generic.List<string>();
            this._pIndex = new System.Collections.Generic.List<PIndexType>();
            this._pInvalidator = new System.Collections.Generic.List<string>();
            this._pSelected = new System.Collections.Generic.List<string>();
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pAddress")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public System.Collections.Generic.List<string> PAddress {
            get {
                return this._pAddress;
            }
            private set {
                this._pAddress = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("pIndex")]
        public System.Collections.Generic.List<PIndexType> PIndex {
            get {
                return this._pIndex;
            }
            private set {
                this._pIndex = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Length")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|[1-9][0-9]*")]
        [System.ComponentModel.DataAnnotations.Required]
        public string Length {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("AccessMode")]
        [System.ComponentModel.DataAnnotations.Required]
        public MelraLin.Video.GenICam.GenApi.AccessT AccessMode {
            get {
                return this._accessMode;
            }
            set {
                this._accessMode = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pCastAlias")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string PCastAlias {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Streamable")]
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.YesNoT.No)]
        public MelraLin.Video.GenICam.GenApi.YesNoT Streamable {
            get {
                return this._streamable;
            }
            set {
                this._streamable = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Address")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        public System.Collections.Generic.List<string> Address {
            get {
                return this._address;
            }
            private set {
                this._address = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public bool AddressSpecified {
            get {
                return ((this.Address.Count != 0));
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Cachable")]
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.CachingModeT.WriteThrough)]
        public MelraLin.Video.GenICam.GenApi.CachingModeT Cachable {
            get {
                return this._cachable;
            }
            set {
                this._cachable = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PollingTime")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        public string PollingTime {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pInvalidator")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public System.Collections.Generic.List<string> PInvalidator {
            get {
                return this._pInvalidator;
            }
            private set {
                this._pInvalidator = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Bit")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        public string Bit {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pPort")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.ComponentModel.DataAnnotations.Required]
        public string PPort {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Extension")]
        public MelraLin.Video.GenICam.GenApi.ExtensionType Extension {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ToolTip")]
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        public string ToolTip {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Description")]
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        public string Description {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("DisplayName")]
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        public string DisplayName {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Visibility")]
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.VisibilityT.Beginner)]
        public MelraLin.Video.GenICam.GenApi.VisibilityT Visibility {
            get {
                return this._visibility;
            }
            set {
                this._visibility = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("DocuURL")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("http://.+")]
        public string DocuUrl {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("MSB")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        public string Msb {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Sign")]
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.SignT.Unsigned)]
        public MelraLin.Video.GenICam.GenApi.SignT Sign {
            get {
                return this._sign;
            }
            set {
                this._sign = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Endianess")]
        [System.ComponentModel.DataAnnotations.Required]
        public MelraLin.Video.GenICam.GenApi.EndianessT Endianess {
            get {
                return this._endianess;
            }
            set {
                this._endianess = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("IsDeprecated")]
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.YesNoT.No)]
        public MelraLin.Video.GenICam.GenApi.YesNoT IsDeprecated {
            get {
                return this._isDeprecated;
            }
            set {
                this._isDeprecated = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("EventID")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string EventId {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("ExposeStatic")]
        public MelraLin.Video.GenICam.GenApi.YesNoT ExposeStatic {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public bool ExposeStaticSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pIsAvailable")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsAvailable {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pIsLocked")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsLocked {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pBlockPolling")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string PBlockPolling {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ImposedAccessMode")]
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.AccessT.Rw)]
        public MelraLin.Video.GenICam.GenApi.AccessT ImposedAccessMode {
            get {
                return this._imposedAccessMode;
            }
            set {
                this._imposedAccessMode = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("IntSwissKnife")]
        public System.Collections.Generic.List<IntSwissKnifeType> IntSwissKnife {
            get {
                return this._intSwissKnife;
            }
            private set {
                this._intSwissKnife = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public bool IntSwissKnifeSpecified {
            get {
                return ((this.IntSwissKnife.Count != 0));
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("LSB")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        public string Lsb {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("MergePriority")]
        public MelraLin.Video.GenICam.GenApi.MergePriorityT MergePriority {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public bool MergePrioritySpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.ComponentModel.DataAnnotations.Required]
        public string Name {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("NameSpace")]
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.NameSpaceT.Custom)]
        public MelraLin.Video.GenICam.GenApi.NameSpaceT NameSpace {
            get {
                return this._nameSpace;
            }
            set {
                this._nameSpace = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public bool PAddressSpecified {
            get {
                return ((this.PAddress.Count != 0));
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pError")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public System.Collections.Generic.List<string> PError {
            get {
                return this._pError;
            }
            private set {
                this._pError = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pAlias")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string PAlias {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public bool PErrorSpecified {
            get {
                return ((this.PError.Count != 0));
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public bool PIndexSpecified {
            get {
                return ((this.PIndex.Count != 0));
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public bool PInvalidatorSpecified {
            get {
                return ((this.PInvalidator.Count != 0));
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pIsImplemented")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsImplemented {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Unit")]
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        public string Unit {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Representation")]
        public IntRepresentationT Representation {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pSelected")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public System.Collections.Generic.List<string> PSelected {
            get {
                return this._pSelected;
            }
            private set {
                this._pSelected = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public bool PSelectedSpecified {
            get {
                return ((this.PSelected.Count != 0));
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public bool RepresentationSpecified {
            get;
            set;
        }
    }
    /// <summary>
    /// The simple node with no functionality.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerDisplayAttribute("{Name}")]
    [System.ComponentModel.DescriptionAttribute("The simple node with no functionality.")]
    [System.Xml.Serialization.XmlTypeAttribute("NodeType", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    public class NodeType : INodeElementTemplate2, MelraLin.Video.GenICam.GenApi.INodeElementTemplate, INodeAttributeTemplate2, MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate {
        
        private MelraLin.Video.GenICam.GenApi.NameSpaceT _nameSpace;
        
        private System.Collections.Generic.List<string> _pError;
        
        private System.Collections.Generic.List<string> _pInvalidator;

        private MelraLin.Video.GenICam.GenApi.VisibilityT _visibility;

        private MelraLin.Video.GenICam.GenApi.AccessT _imposedAccessMode = MelraLin.Video.GenICam.GenApi.AccessT.Rw;

        private MelraLin.Video.GenICam.GenApi.YesNoT _isDeprecated = MelraLin.Video.GenICam.GenApi.YesNoT.No;
        
        public NodeType() {
            this._pError = new System.Collections.Generic.List<string>();
            this._pInvalidator = new System.Collections.Generic.List<string>();
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Extension")]
        public MelraLin.Video.GenICam.GenApi.ExtensionType Extension {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ToolTip")]
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        public string ToolTip {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Description")]
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        public string Description {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("DisplayName")]
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        public string DisplayName {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Visibility")]
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.VisibilityT.Beginner)]
        public MelraLin.Video.GenICam.GenApi.VisibilityT Visibility {
            get {
                return this._visibility;
            }
            set {
                this._visibility = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("DocuURL")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("http://.+")]
        public string DocuUrl {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("IsDeprecated")]
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.YesNoT.No)]
        public MelraLin.Video.GenICam.GenApi.YesNoT IsDeprecated {
            get {
                return this._isDeprecated;
            }
            set {
                this._isDeprecated = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("EventID")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string EventId {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("ExposeStatic")]
        public MelraLin.Video.GenICam.GenApi.YesNoT ExposeStatic {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public bool ExposeStaticSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pIsAvailable")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsAvailable {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pIsLocked")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsLocked {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pBlockPolling")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string PBlockPolling {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ImposedAccessMode")]
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.AccessT.Rw)]
        public MelraLin.Video.GenICam.GenApi.AccessT ImposedAccessMode {
            get {
                return this._imposedAccessMode;
            }
            set {
                this._imposedAccessMode = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("MergePriority")]
        public MelraLin.Video.GenICam.GenApi.MergePriorityT MergePriority {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public bool MergePrioritySpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.ComponentModel.DataAnnotations.Required]
        public string Name {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("NameSpace")]
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.NameSpaceT.Custom)]
        public MelraLin.Video.GenICam.GenApi.NameSpaceT NameSpace {
            get {
                return this._nameSpace;
            }
            set {
                this._nameSpace = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pError")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public System.Collections.Generic.List<string> PError {
            get {
                return this._pError;
            }
            private set {
                this._pError = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pAlias")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string PAlias {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pCastAlias")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string PCastAlias {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public bool PErrorSpecified {
            get {
                return ((this.PError.Count != 0));
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pInvalidator")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public System.Collections.Generic.List<string> PInvalidator {
            get {
                return this._pInvalidator;
            }
            private set {
                this._pInvalidator = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public bool PInvalidatorSpecified {
            get {
                return ((this.PInvalidator.Count != 0));
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pIsImplemented")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsImplemented {
            get;
            set;
        }
    }

}
