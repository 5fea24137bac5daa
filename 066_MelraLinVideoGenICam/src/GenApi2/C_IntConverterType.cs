namespace MelraLin.Video.GenICam.GenApi2 {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.ComponentModel.DescriptionAttribute("Bi-directional Integer swiss knife.")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.Xml.Serialization.XmlTypeAttribute("IntConverterType", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerDisplayAttribute("{Name}")]
    public class IntConverterType : MelraLin.Video.GenICam.GenApi.IIntConverterType, MelraLin.Video.GenICam.GenApi.INodeElementTemplate, MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate, MelraLin.Video.GenICam.GenApi.ITypeEx, INodeElementTemplate2, INodeAttributeTemplate2 {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<IntConverterTypeConstant> _constant;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<IntConverterTypeExpression> _expression;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.NameSpaceT _nameSpace;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<string> _pError;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<string> _pInvalidator;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<IntConverterTypePVariable> _pVariable;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.VisibilityT _visibility;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.AccessT _imposedAccessMode = MelraLin.Video.GenICam.GenApi.AccessT.Rw;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.YesNoT _isDeprecated = MelraLin.Video.GenICam.GenApi.YesNoT.No;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.SlopeT _slope = MelraLin.Video.GenICam.GenApi.SlopeT.Automatic;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.YesNoT _streamable = MelraLin.Video.GenICam.GenApi.YesNoT.No;
        
        public IntConverterType() {
            this._pError = new System.Collections.Generic.List<string>();
            this._pInvalidator = new System.Collections.Generic.List<string>();
            this._pVariable = new System.Collections.Generic.List<IntConverterTypePVariable>();
            this._constant = new System.Collections.Generic.List<IntConverterTypeConstant>();
            this._expression = new System.Collections.Generic.List<IntConverterTypeExpression>();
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
        
        [System.Xml.Serialization.XmlElementAttribute("pVariable")]
        public System.Collections.Generic.List<IntConverterTypePVariable> PVariable {
            get {
                return this._pVariable;
            }
            private set {
                this._pVariable = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Constant")]
        public System.Collections.Generic.List<IntConverterTypeConstant> Constant {
            get {
                return this._constant;
            }
            private set {
                this._constant = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ConstantSpecified {
            get {
                return this.Constant.Count != 0;
            }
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
        
        [System.Xml.Serialization.XmlElementAttribute("Expression")]
        public System.Collections.Generic.List<IntConverterTypeExpression> Expression {
            get {
                return this._expression;
            }
            private set {
                this._expression = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExpressionSpecified {
            get {
                return this.Expression.Count != 0;
            }
        }
        
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("FormulaTo")]
        public string FormulaTo {
            get;
            set;
        }
        
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("FormulaFrom")]
        public string FormulaFrom {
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
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pValue")]
        public string PValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PVariableSpecified {
            get {
                return this.PVariable.Count != 0;
            }
        }
        
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.Xml.Serialization.XmlElementAttribute("Unit")]
        public string Unit {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Representation")]
        public IntRepresentationT Representation {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RepresentationSpecified {
            get;
            set;
        }
        
        [System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.SlopeT.Automatic)]
        [System.Xml.Serialization.XmlElementAttribute("Slope")]
        public MelraLin.Video.GenICam.GenApi.SlopeT Slope {
            get {
                return this._slope;
            }
            set {
                this._slope = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.Xml.Serialization.XmlTypeAttribute("IntConverterTypeConstant", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class IntConverterTypeConstant {
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        public string Name {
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
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.Xml.Serialization.XmlTypeAttribute("IntConverterTypeExpression", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class IntConverterTypeExpression {
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        public string Name {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get;
            set;
        }
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.Xml.Serialization.XmlTypeAttribute("IntConverterTypePVariable", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class IntConverterTypePVariable {
        
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*((.Value)|(.Max)|(.Min)|(.Inc)|(.AccessMode)|(.Visibility)|(.CachingMode)|(.Entry.[A-Za-z][0-9A-Za-z_]*))?")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        public string Name {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get;
            set;
        }
    }
}
