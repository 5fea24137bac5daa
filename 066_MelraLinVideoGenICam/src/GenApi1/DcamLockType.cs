#pragma warning disable 1591

namespace MelraLin.Video.GenICam.GenApi1 {
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Diagnostics;
    using System.ComponentModel;
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.genicam.org/GenApi/Version_1_0")]
    [DebuggerDisplay("{Name}")]
    public class DcamLockType : IRegisterElementTemplate1, MelraLin.Video.GenICam.GenApi.IRegisterElementTemplate, MelraLin.Video.GenICam.GenApi.INodeElementTemplate, MelraLin.Video.GenICam.GenApi.INodeInvalidators, MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate {
        
        [XmlIgnore()]
        private System.Collections.Generic.List<string> _address;
        
        [XmlIgnore()]
        private System.Collections.Generic.List<SwissKnifeType> _intSwissKnife;
        
        [XmlIgnore()]
        private System.Collections.Generic.List<string> _pAddress;
        
        [XmlIgnore()]
        private System.Collections.Generic.List<RegisterElementTemplatePIndex> _pIndex;
        
        [XmlIgnore()]
        private System.Collections.Generic.List<string> _pInvalidator;
        
        [XmlIgnore()]
        private MelraLin.Video.GenICam.GenApi.AccessT _accessMode;
        
        [XmlIgnore()]
        private MelraLin.Video.GenICam.GenApi.AccessT _imposedAccessMode = MelraLin.Video.GenICam.GenApi.AccessT.Rw;
        
        [XmlIgnore()]
        private MelraLin.Video.GenICam.GenApi.CachingModeT _cachable;
        
        [XmlIgnore()]
        private MelraLin.Video.GenICam.GenApi.NameSpaceT _nameSpace;
        
        [XmlIgnore()]
        private MelraLin.Video.GenICam.GenApi.VisibilityT _visibility;
        
        [XmlIgnore()]
        private MelraLin.Video.GenICam.GenApi.YesNoT _streamable = MelraLin.Video.GenICam.GenApi.YesNoT.No;
        
        public DcamLockType() {
            this._address = new System.Collections.Generic.List<string>();
            this._intSwissKnife = new System.Collections.Generic.List<SwissKnifeType>();
            this._pAddress = new System.Collections.Generic.List<string>();
            this._pIndex = new System.Collections.Generic.List<RegisterElementTemplatePIndex>();
            this._pInvalidator = new System.Collections.Generic.List<string>();
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Length")]
        public string Length {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pLength")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PLength {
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
        
        [System.Xml.Serialization.XmlElementAttribute("pAlias")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PAlias {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Streamable")]
        [System.ComponentModel.DefaultValue(MelraLin.Video.GenICam.GenApi.YesNoT.No)]
        public MelraLin.Video.GenICam.GenApi.YesNoT Streamable {
            get {
                return this._streamable;
            }
            set {
                this._streamable = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Address")]
        [System.ComponentModel.DataAnnotations.RegularExpression("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        public System.Collections.Generic.List<string> Address {
            get {
                return this._address;
            }
            private set {
                this._address = value;
            }
        }

        [XmlIgnore()]
        public bool AddressSpecified {
            get {
                return (this.Address.Count != 0);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pPort")]
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PPort {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Cachable")]
        [System.ComponentModel.DefaultValue(MelraLin.Video.GenICam.GenApi.CachingModeT.WriteThrough)]
        public MelraLin.Video.GenICam.GenApi.CachingModeT Cachable {
            get {
                return this._cachable;
            }
            set {
                this._cachable = value;
            }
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
        public string DisplayName {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Visibility")]
        [System.ComponentModel.DefaultValue(MelraLin.Video.GenICam.GenApi.VisibilityT.Beginner)]
        public MelraLin.Video.GenICam.GenApi.VisibilityT Visibility {
            get {
                return this._visibility;
            }
            set {
                this._visibility = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("EventID")]
        [System.ComponentModel.DataAnnotations.RegularExpression("([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string EventId {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PollingTime")]
        public string PollingTime {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pInvalidator")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public System.Collections.Generic.List<string> PInvalidator {
            get {
                return this._pInvalidator;
            }
            private set {
                this._pInvalidator = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FeatureID")]
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.RegularExpression("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        public string FeatureId {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pIsAvailable")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsAvailable {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pIsLocked")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsLocked {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ImposedAccessMode")]
        [System.ComponentModel.DefaultValue(MelraLin.Video.GenICam.GenApi.AccessT.Rw)]
        public MelraLin.Video.GenICam.GenApi.AccessT ImposedAccessMode {
            get {
                return this._imposedAccessMode;
            }
            set {
                this._imposedAccessMode = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("IntSwissKnife")]
        public System.Collections.Generic.List<SwissKnifeType> IntSwissKnife {
            get {
                return this._intSwissKnife;
            }
            private set {
                this._intSwissKnife = value;
            }
        }

        [XmlIgnore()]
        public bool IntSwissKnifeSpecified {
            get {
                return (this.IntSwissKnife.Count != 0);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pAddress")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public System.Collections.Generic.List<string> PAddress {
            get {
                return this._pAddress;
            }
            private set {
                this._pAddress = value;
            }
        }

        [XmlIgnore()]
        public bool PAddressSpecified {
            get {
                return (this.PAddress.Count != 0);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pIndex")]
        public System.Collections.Generic.List<RegisterElementTemplatePIndex> PIndex {
            get {
                return this._pIndex;
            }
            private set {
                this._pIndex = value;
            }
        }

        [XmlIgnore()]
        public bool PIndexSpecified {
            get {
                return (this.PIndex.Count != 0);
            }
        }

        [XmlIgnore()]
        public bool PInvalidatorSpecified {
            get {
                return (this.PInvalidator.Count != 0);
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("pIsImplemented")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsImplemented {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Timeout")]
        public string Timeout {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("MergePriority")]
        public MelraLin.Video.GenICam.GenApi.MergePriorityT MergePriority {
            get;
            set;
        }

        [XmlIgnore()]
        public bool MergePrioritySpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string Name {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("NameSpace")]
        [System.ComponentModel.DefaultValue(MelraLin.Video.GenICam.GenApi.NameSpaceT.Custom)]
        public MelraLin.Video.GenICam.GenApi.NameSpaceT NameSpace {
            get {
                return this._nameSpace;
            }
            set {
                this._nameSpace = value;
            }
        }
    }
}
