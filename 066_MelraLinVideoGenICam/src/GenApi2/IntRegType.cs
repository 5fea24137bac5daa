#pragma warning disable 1591

namespace MelraLin.Video.GenICam.GenApi2 {
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Maps to a register of Integer type.
    /// </summary>
    [System.ComponentModel.DescriptionAttribute("Maps to a register of Integer type.")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    [System.Diagnostics.DebuggerDisplayAttribute("{Name}")]
    public class IntRegType : MelraLin.Video.GenICam.GenApi.IIntRegType, MelraLin.Video.GenICam.GenApi.IRegisterElementTemplate, MelraLin.Video.GenICam.GenApi.INodeElementTemplate, MelraLin.Video.GenICam.GenApi.INodeInvalidators, MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate, MelraLin.Video.GenICam.GenApi.ITypeEx, IRegisterElementTemplate2, INodeAttributeTemplate2 {
        
        /// <summary>
        /// Length in bytes of the register (valid Node of Endianess .. PollingTime)
        /// </summary>
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|[1-9][0-9]*")]
        [System.Xml.Serialization.XmlElementAttribute("Length")]
        public string Length {
            get;
            set;
        }
        
        /// <summary>
        /// Pmax name of the length node
        /// </summary>
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pLength")]
        public string PLength {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.AccessT _accessMode;
        
        /// <summary>
        /// Gets or sets the Access mode
        /// </summary>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("AccessMode")]
        public MelraLin.Video.GenICam.GenApi.AccessT AccessMode {
            get {
                return this._accessMode;
            }
            set {
                this._accessMode = value;
            }
        }
        
        /// <summary>
        /// Reference to an IIntegerCastAlias node
        /// </summary>
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pCastAlias")]
        public string PCastAlias {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.YesNoT _streamable = MelraLin.Video.GenICam.GenApi.YesNoT.No;
        
        /// <summary>
        /// Flags a register as valid for inclusion in the device streaming protocol.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.YesNoT.No)]
        [System.Xml.Serialization.XmlElementAttribute("Streamable")]
        public MelraLin.Video.GenICam.GenApi.YesNoT Streamable {
            get {
                return this._streamable;
            }
            set {
                this._streamable = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<string> _address;
        
        /// <summary>
        /// Mapping to offset from XML beginning inside current address space (default segment), or offset from p_registerBase. This may be given by a value, a symbolic (giving a value), a swiss knife or a node (Integer, masked Integer or swiss knife)
        /// </summary>
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        [System.Xml.Serialization.XmlElementAttribute("Address")]
        public System.Collections.Generic.List<string> Address {
            get {
                return this._address;
            }
            private set {
                this._address = value;
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether the Address property is specified. This property is part of the framework's infrastructure and is used to support strict XML-schema compliance.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AddressSpecified {
            get {
                return (this.Address.Count != 0);
            }
        }
        
        /// <summary>
        /// Reference to a port node
        /// </summary>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pPort")]
        public string PPort {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.CachingModeT _cachable = MelraLin.Video.GenICam.GenApi.CachingModeT.WriteThrough;
        
        /// <summary>
        /// Gets or sets if a node's value may/must be cached inside the GenApi module and which caching mode to use.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.CachingModeT.WriteThrough)]
        [System.Xml.Serialization.XmlElementAttribute("Cachable")]
        public MelraLin.Video.GenICam.GenApi.CachingModeT Cachable {
            get {
                return this._cachable;
            }
            set {
                this._cachable = value;
            }
        }
        
        /// <summary>
        /// Additional information
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Extension")]
        public MelraLin.Video.GenICam.GenApi.ExtensionType Extension {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the tool tip.
        /// </summary>
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.Xml.Serialization.XmlElementAttribute("ToolTip")]
        public string ToolTip {
            get;
            set;
        }
        
        /// <summary>
        /// Node description (shows up in a tooltip, also describes the node's meaning)
        /// </summary>
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.Xml.Serialization.XmlElementAttribute("Description")]
        public string Description {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.Xml.Serialization.XmlElementAttribute("DisplayName")]
        public string DisplayName {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.VisibilityT _visibility = MelraLin.Video.GenICam.GenApi.VisibilityT.Beginner;
        
        /// <summary>
        /// Visibility to user Interface
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.VisibilityT.Beginner)]
        [System.Xml.Serialization.XmlElementAttribute("Visibility")]
        public MelraLin.Video.GenICam.GenApi.VisibilityT Visibility {
            get {
                return this._visibility;
            }
            set {
                this._visibility = value;
            }
        }
        
        /// <summary>
        /// Link to nodes documentation
        /// </summary>
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("http://.+")]
        [System.Xml.Serialization.XmlElementAttribute("DocuURL")]
        public string DocuUrl {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<string> _pInvalidator;
        
        /// <summary>
        /// Reference to a node that invalidates this node
        /// </summary>
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pInvalidator")]
        public System.Collections.Generic.List<string> PInvalidator {
            get {
                return this._pInvalidator;
            }
            private set {
                this._pInvalidator = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.SignT _sign = MelraLin.Video.GenICam.GenApi.SignT.Unsigned;
        
        /// <summary>
        /// Gets or sets the sign.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.SignT.Unsigned)]
        [System.Xml.Serialization.XmlElementAttribute("Sign")]
        public MelraLin.Video.GenICam.GenApi.SignT Sign {
            get {
                return this._sign;
            }
            set {
                this._sign = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.EndianessT _endianess;
        
        /// <summary>
        /// Gets or sets the type of the endian.
        /// </summary>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("Endianess")]
        public MelraLin.Video.GenICam.GenApi.EndianessT Endianess {
            get {
                return this._endianess;
            }
            set {
                this._endianess = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.YesNoT _isDeprecated = MelraLin.Video.GenICam.GenApi.YesNoT.No;
        
        /// <summary>
        /// Flags a deprecated register
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.YesNoT.No)]
        [System.Xml.Serialization.XmlElementAttribute("IsDeprecated")]
        public MelraLin.Video.GenICam.GenApi.YesNoT IsDeprecated {
            get {
                return this._isDeprecated;
            }
            set {
                this._isDeprecated = value;
            }
        }
        
        /// <summary>
        /// Hex value, displayed inside an event packet (or displayed if read)
        /// </summary>
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("([0-9A-Fa-f][0-9A-Fa-f])+")]
        [System.Xml.Serialization.XmlElementAttribute("EventID")]
        public string EventId {
            get;
            set;
        }
        
        /// <summary>
        /// Expose static node to SFNC
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("ExposeStatic")]
        public MelraLin.Video.GenICam.GenApi.YesNoT ExposeStatic {
            get;
            set;
        }
        
        /// <summary>
        /// Gets a value indicating whether the ExposeStatic property is specified. This property is part of the framework's infrastructure and is used to support strict XML-schema compliance.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExposeStaticSpecified {
            get;
            set;
        }
        
        /// <summary>
        /// Reference to a node that is not always available
        /// </summary>
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pIsAvailable")]
        public string PIsAvailable {
            get;
            set;
        }
        
        /// <summary>
        /// Reference to a node that is not always writable
        /// </summary>
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pIsLocked")]
        public string PIsLocked {
            get;
            set;
        }
        
        /// <summary>
        /// Reference to a node that blocks polling
        /// </summary>
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pBlockPolling")]
        public string PBlockPolling {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.AccessT _imposedAccessMode = MelraLin.Video.GenICam.GenApi.AccessT.Rw;
        
        /// <summary>
        /// Gets or sets the imposed access mode.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.AccessT.Rw)]
        [System.Xml.Serialization.XmlElementAttribute("ImposedAccessMode")]
        public MelraLin.Video.GenICam.GenApi.AccessT ImposedAccessMode {
            get {
                return this._imposedAccessMode;
            }
            set {
                this._imposedAccessMode = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<IntSwissKnifeType> _intSwissKnife;
        
        /// <summary>
        /// Addresses are defined by a formula
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("IntSwissKnife")]
        public System.Collections.Generic.List<IntSwissKnifeType> IntSwissKnife {
            get {
                return this._intSwissKnife;
            }
            private set {
                this._intSwissKnife = value;
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether the IntSwissKnife property is specified. This property is part of the framework's infrastructure and is used to support strict XML-schema compliance.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntSwissKnifeSpecified {
            get {
                return (this.IntSwissKnife.Count != 0);
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<string> _pAddress;
        
        /// <summary>
        /// Reference to Integer or masked Integer node containing mapping to offset from beginning of the XML inside current address space (default segment), or offset from pRegisterBase.
        /// </summary>
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pAddress")]
        public System.Collections.Generic.List<string> PAddress {
            get {
                return this._pAddress;
            }
            private set {
                this._pAddress = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<PIndexType> _pIndex;
        
        /// <summary>
        /// Node that indexes target of address (address needs indirect access)
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("pIndex")]
        public System.Collections.Generic.List<PIndexType> PIndex {
            get {
                return this._pIndex;
            }
            private set {
                this._pIndex = value;
            }
        }
        
        /// <summary>
        /// Merge priority for implementation specific nodes
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("MergePriority")]
        public MelraLin.Video.GenICam.GenApi.MergePriorityT MergePriority {
            get;
            set;
        }
        
        /// <summary>
        /// Gets a value indicating whether the MergePriority property is specified. This property is part of the framework's infrastructure and is used to support strict XML-schema compliance.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MergePrioritySpecified {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        public string Name {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.NameSpaceT _nameSpace;
        
        /// <summary>
        /// Gets or sets the NameSpace.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.NameSpaceT.Custom)]
        [System.Xml.Serialization.XmlAttributeAttribute("NameSpace")]
        public MelraLin.Video.GenICam.GenApi.NameSpaceT NameSpace {
            get {
                return this._nameSpace;
            }
            set {
                this._nameSpace = value;
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether the PAddress property is specified. This property is part of the framework's infrastructure and is used to support strict XML-schema compliance.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PAddressSpecified {
            get {
                return (this.PAddress.Count != 0);
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<string> _pError;
        
        /// <summary>
        /// An error if error value (RegPortError) is read (as of GenApi 3.0.2)
        /// </summary>
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pError")]
        public System.Collections.Generic.List<string> PError {
            get {
                return this._pError;
            }
            private set {
                this._pError = value;
            }
        }
        
        /// <summary>
        /// Reference to an integer or an enumeration node that holds the value. That node is a readable/writable alias for the current value (this node may be accessed inside an EventHandler when an event is fired).
        /// </summary>
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pAlias")]
        public string PAlias {
            get;
            set;
        }
        
        /// <summary>
        /// Gets a value indicating whether the PError property is specified. This property is part of the framework's infrastructure and is used to support strict XML-schema compliance.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PErrorSpecified {
            get {
                return (this.PError.Count != 0);
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether the PIndex property is specified. This property is part of the framework's infrastructure and is used to support strict XML-schema compliance.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PIndexSpecified {
            get {
                return (this.PIndex.Count != 0);
            }
        }
        
        /// <summary>
        /// Polling interval in microseconds
        /// </summary>
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        [System.Xml.Serialization.XmlElementAttribute("PollingTime")]
        public string PollingTime {
            get;
            set;
        }
        
        /// <summary>
        /// Gets a value indicating whether the PInvalidator property is specified. This property is part of the framework's infrastructure and is used to support strict XML-schema compliance.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PInvalidatorSpecified {
            get {
                return (this.PInvalidator.Count != 0);
            }
        }
        
        /// <summary>
        /// Reference to a node that is not always implemented
        /// </summary>
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pIsImplemented")]
        public string PIsImplemented {
            get;
            set;
        }
        
        /// <summary>
        /// Describes the engineering unit in which the value is represented (e.g. dB)
        /// </summary>
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.Xml.Serialization.XmlElementAttribute("Unit")]
        public string Unit {
            get;
            set;
        }
        
        /// <summary>
        /// Suggested representation in a generic user interface
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Representation")]
        public IntRepresentationT Representation {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<string> _pSelected;
        
        /// <summary>
        /// Reference to an enumeration or an enumeration item node being selected by current node
        /// </summary>
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pSelected")]
        public System.Collections.Generic.List<string> PSelected {
            get {
                return this._pSelected;
            }
            private set {
                this._pSelected = value;
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether the PSelected property is specified. This property is part of the framework's infrastructure and is used to support strict XML-schema compliance.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PSelectedSpecified {
            get {
                return (this.PSelected.Count != 0);
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether the Representation property is specified. This property is part of the framework's infrastructure and is used to support strict XML-schema compliance.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RepresentationSpecified {
            get;
            set;
        }
        
        public IntRegType() {
            this._pError = new System.Collections.Generic.List<string>();
            this._address = new System.Collections.Generic.List<string>();
            this._intSwissKnife = new System.Collections.Generic.List<IntSwissKnifeType>();
            this._pAddress = new System.Collections.Generic.List<string>();
            this._pIndex = new System.Collections.Generic.List<PIndexType>();
            this._pInvalidator = new System.Collections.Generic.List<string>();
            this._pSelected = new System.Collections.Generic.List<string>();
        }
    }
}

#pragma warning restore 1591
