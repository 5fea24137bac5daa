#pragma warning disable 1591

namespace MelraLin.Video.GenICam.GenApi2 {
    using System;
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using MelraLin.Video.GenICam.GenApi;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("StringType", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    [System.ComponentModel.DescriptionAttribute("String node")]
    [System.Diagnostics.DebuggerDisplayAttribute("{Name}")]
    public class StringType : IStringType, INodeElementTemplate, INodeAttributeTemplate, IValueType, ITypeEx, INodeElementTemplate2, INodeAttributeTemplate2 {
        [System.Xml.Serialization.XmlIgnore()]
        private MelraLin.Video.GenICam.GenApi.NameSpaceT _nameSpace;
        
        [System.Xml.Serialization.XmlIgnore()]
        private List<string> _pError;
        [System.Xml.Serialization.XmlIgnore()]
        private List<string> _pInvalidator;

        [System.Xml.Serialization.XmlIgnore()]
        private MelraLin.Video.GenICam.GenApi.VisibilityT _visibility;
        
        [System.Xml.Serialization.XmlIgnore()]
        private MelraLin.Video.GenICam.GenApi.AccessT _imposedAccessMode = MelraLin.Video.GenICam.GenApi.AccessT.Rw;
        
        [System.Xml.Serialization.XmlIgnore()]
        private MelraLin.Video.GenICam.GenApi.YesNoT _isDeprecated = MelraLin.Video.GenICam.GenApi.YesNoT.No;
        
        [System.Xml.Serialization.XmlIgnore()]
        private MelraLin.Video.GenICam.GenApi.YesNoT _streamable = MelraLin.Video.GenICam.GenApi.YesNoT.No;

        public StringType() {
            this._pError = new List<string>();
            this._pInvalidator = new List<string>();
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Extension")]
        public MelraLin.Video.GenICam.GenApi.ExtensionType Extension { get; set; }

        /// <remarks/>
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        [System.Xml.Serialization.XmlElementAttribute("ToolTip")]
        public string ToolTip { get; set; }

        /// <remarks/>
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        [System.Xml.Serialization.XmlElementAttribute("Description")]
        public string Description { get; set; }

        /// <remarks/>
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        [System.Xml.Serialization.XmlElementAttribute("DisplayName")]
        public string DisplayName { get; set; }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.VisibilityT.Beginner)]
        [System.Xml.Serialization.XmlElementAttribute("Visibility")]
        public MelraLin.Video.GenICam.GenApi.VisibilityT Visibility {
            get => this._visibility;
            set => this._visibility = value;
        }

        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RegularExpression("http://.+")]
        [System.Xml.Serialization.XmlElementAttribute("DocuURL")]
        public string DocuUrl { get; set; }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.YesNoT.No)]
        [System.Xml.Serialization.XmlElementAttribute("IsDeprecated")]
        public MelraLin.Video.GenICam.GenApi.YesNoT IsDeprecated {
            get => this._isDeprecated;
            set => this._isDeprecated = value;
        }

        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RegularExpression("([0-9A-Fa-f][0-9A-Fa-f])+")]
        [System.Xml.Serialization.XmlElementAttribute("EventID")]
        public string EventId { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("ExposeStatic")]
        public MelraLin.Video.GenICam.GenApi.YesNoT ExposeStatic { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExposeStaticSpecified { get; set; }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pIsAvailable")]
        public string PIsAvailable { get; set; }

        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pIsLocked")]
        public string PIsLocked { get; set; }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pBlockPolling")]
        public string PBlockPolling { get; set; }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.AccessT.Rw)]
        [System.Xml.Serialization.XmlElementAttribute("ImposedAccessMode")]
        public MelraLin.Video.GenICam.GenApi.AccessT ImposedAccessMode {
            get => this._imposedAccessMode;
            set => this._imposedAccessMode = value;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("MergePriority")]
        public MelraLin.Video.GenICam.GenApi.MergePriorityT MergePriority { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MergePrioritySpecified { get; set; }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [System.ComponentModel.DataAnnotations.Required()]
        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        public string Name { get; set; }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.NameSpaceT.Custom)]
        [System.Xml.Serialization.XmlAttributeAttribute("NameSpace")]
        public MelraLin.Video.GenICam.GenApi.NameSpaceT NameSpace {
            get => this._nameSpace;
            set => this._nameSpace = value;
        }

        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pError")]
        public List<string> PError {
            get => this._pError;
            private set => this._pError = value;
        }

        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pAlias")]
        public string PAlias { get; set; }

        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pCastAlias")]
        public string PCastAlias { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PErrorSpecified => PError.Count != 0;

        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pInvalidator")]
        public List<string> PInvalidator {
            get => this._pInvalidator;
            private set => this._pInvalidator = value;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PInvalidatorSpecified => PInvalidator.Count != 0;

        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pIsImplemented")]
        public string PIsImplemented { get; set; }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.YesNoT.No)]
        [System.Xml.Serialization.XmlElementAttribute("Streamable")]
        public MelraLin.Video.GenICam.GenApi.YesNoT Streamable {
            get => this._streamable;
            set => this._streamable = value;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Value")]
        public string Value { get; set; }
        
        /// <remarks/>
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pValue")]
        public string PValue { get; set; }
    }
}
#pragma warning restore 1591
