namespace MelraLin.Video.GenICam.GenApi2 {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.ComponentModel.DescriptionAttribute("Integer node which can be used to collect Value, Min, Max, and Inc or be used as Multiplexer or be used as Replicator.")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.Xml.Serialization.XmlTypeAttribute("IntegerType", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerDisplayAttribute("{Name}")]
    public class IntegerType : MelraLin.Video.GenICam.GenApi.IIntegerType, MelraLin.Video.GenICam.GenApi.INodeElementTemplate, MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate, MelraLin.Video.GenICam.GenApi.IValueType, MelraLin.Video.GenICam.GenApi.ITypeEx, INodeElementTemplate2, INodeAttributeTemplate2 {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.NameSpaceT _nameSpace;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<string> _pError;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<string> _pInvalidator;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<string> _pSelected;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<string> _pValueCopy;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<IntegerTypePValueIndexed> _pValueIndexed;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<IntegerTypeValueIndexed> _valueIndexed;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.VisibilityT _visibility;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.AccessT _imposedAccessMode = MelraLin.Video.GenICam.GenApi.AccessT.Rw;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.YesNoT _isDeprecated = MelraLin.Video.GenICam.GenApi.YesNoT.No;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.YesNoT _streamable = MelraLin.Video.GenICam.GenApi.YesNoT.No;
        
        public IntegerType() {
            this._pError = new System.Collections.Generic.List<string>();
            this._pInvalidator = new System.Collections.Generic.List<string>();
            this._pValueCopy = new System.Collections.Generic.List<string>();
            this._valueIndexed = new System.Collections.Generic.List<IntegerTypeValueIndexed>();
            this._pValueIndexed = new System.Collections.Generic.List<IntegerTypePValueIndexed>();
            this._pSelected = new System.Collections.Generic.List<string>();
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Extension")]
        public MelraLin.Video.GenICam.GenApi.ExtensionType Extension {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.Xml.Serialization.XmlElementAttribute("ToolTip")]
        public string ToolTip {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.Xml.Serialization.XmlElementAttribute("Description")]
        public string Description {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.Xml.Serialization.XmlElementAttribute("DisplayName")]
        public string DisplayName {
            get;
            set;
        }
        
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
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("http://.+")]
        [System.Xml.Serialization.XmlElementAttribute("DocuURL")]
        public string DocuUrl {
            get;
            set;
        }
        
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
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("([0-9A-Fa-f][0-9A-Fa-f])+")]
        [System.Xml.Serialization.XmlElementAttribute("EventID")]
        public string EventId {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("ExposeStatic")]
        public MelraLin.Video.GenICam.GenApi.YesNoT ExposeStatic {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExposeStaticSpecified {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pIsAvailable")]
        public string PIsAvailable {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pIsLocked")]
        public string PIsLocked {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pBlockPolling")]
        public string PBlockPolling {
            get;
            set;
        }
        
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
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        [System.Xml.Serialization.XmlElementAttribute("Max")]
        public string Max {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pMax")]
        public string PMax {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|[1-9][0-9]*")]
        [System.Xml.Serialization.XmlElementAttribute("Inc")]
        public string Inc {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        [System.Xml.Serialization.XmlElementAttribute("Min")]
        public string Min {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pMin")]
        public string PMin {
            get;
            set;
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
        
        [System.Xml.Serialization.XmlElementAttribute("pValueIndexed")]
        public System.Collections.Generic.List<IntegerTypePValueIndexed> PValueIndexed {
            get {
                return this._pValueIndexed;
            }
            private set {
                this._pValueIndexed = value;
            }
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        [System.Xml.Serialization.XmlElementAttribute("ValueDefault")]
        public string ValueDefault {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pValueDefault")]
        public string PValueDefault {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        public string Name {
            get;
            set;
        }
        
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
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pAlias")]
        public string PAlias {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pCastAlias")]
        public string PCastAlias {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PErrorSpecified {
            get {
                return this.PError.Count != 0;
            }
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pInc")]
        public string PInc {
            get;
            set;
        }
        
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
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        [System.Xml.Serialization.XmlElementAttribute("Value")]
        public string Value {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pValueCopy")]
        public System.Collections.Generic.List<string> PValueCopy {
            get {
                return this._pValueCopy;
            }
            private set {
                this._pValueCopy = value;
            }
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pValue")]
        public string PValue {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pIndex")]
        public string PIndex {
            get;
            set;
        }
        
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
        public bool PInvalidatorSpecified {
            get {
                return this.PInvalidator.Count != 0;
            }
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pIsImplemented")]
        public string PIsImplemented {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Representation")]
        public IntRepresentationT Representation {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.Xml.Serialization.XmlElementAttribute("ValidValueSet")]
        public string ValidValueSet {
            get;
            set;
        }
        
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
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PSelectedSpecified {
            get {
                return this.PSelected.Count != 0;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PValueCopySpecified {
            get {
                return this.PValueCopy.Count != 0;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ValueIndexed")]
        public System.Collections.Generic.List<IntegerTypeValueIndexed> ValueIndexed {
            get {
                return this._valueIndexed;
            }
            private set {
                this._valueIndexed = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PValueIndexedSpecified {
            get {
                return this.PValueIndexed.Count != 0;
            }
        }
        
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.Xml.Serialization.XmlElementAttribute("Unit")]
        public string Unit {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RepresentationSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValueIndexedSpecified {
            get {
                return this.ValueIndexed.Count != 0;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.Xml.Serialization.XmlTypeAttribute("IntegerTypePValueIndexed", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class IntegerTypePValueIndexed {
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute("Index")]
        public string Index {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get;
            set;
        }
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.Xml.Serialization.XmlTypeAttribute("IntegerTypeValueIndexed", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class IntegerTypeValueIndexed {
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute("Index")]
        public string Index {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get;
            set;
        }
    }
}
