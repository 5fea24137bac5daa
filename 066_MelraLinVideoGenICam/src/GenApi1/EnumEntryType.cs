#pragma warning disable 1591

namespace MelraLin.Video.GenICam.GenApi1 {
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Diagnostics;
    using System.ComponentModel;
    using System.Xml;
    using System;
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.genicam.org/GenApi/Version_1_0")]
    [DebuggerDisplay("{Name}")]
    public class EnumEntryType : MelraLin.Video.GenICam.GenApi.IEnumEntryType, MelraLin.Video.GenICam.GenApi.INodeElementTemplate, MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate, MelraLin.Video.GenICam.GenApi.ITypeEx {
        
        [XmlIgnore()]
        private MelraLin.Video.GenICam.GenApi.AccessT _imposedAccessMode = MelraLin.Video.GenICam.GenApi.AccessT.Rw;
        
        [XmlIgnore()]
        private MelraLin.Video.GenICam.GenApi.NameSpaceT _nameSpace;
        
        [XmlIgnore()]
        private MelraLin.Video.GenICam.GenApi.VisibilityT _visibility;
        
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
        
        [System.Xml.Serialization.XmlAttributeAttribute("MergePriority")]
        public MelraLin.Video.GenICam.GenApi.MergePriorityT MergePriority {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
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
        
        [System.Xml.Serialization.XmlElementAttribute("pAlias")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PAlias {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("pIsImplemented")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsImplemented {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Value")]
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.RegularExpression("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        public string Value {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Symbolic")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string Symbolic {
            get;
            set;
        }
    }
}
