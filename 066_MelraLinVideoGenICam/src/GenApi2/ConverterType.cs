namespace MelraLin.Video.GenICam.GenApi2 {
    using System.Xml.Serialization;
    using System.Collections.Generic;
    using MelraLin.Video.GenICam.GenApi;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("ConverterType", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    [System.ComponentModel.DescriptionAttribute("Bi-directional Float swiss knife.")]
    [System.Diagnostics.DebuggerDisplayAttribute("{Name}")]
    public class ConverterType : IConverterType, INodeElementTemplate, INodeAttributeTemplate, IValueType, ITypeEx, INodeElementTemplate2, INodeAttributeTemplate2 {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("pInvalidator")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PInvalidator {
            get {
                return this.pInvalidatorField;
            }
            private set {
                this.pInvalidatorField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Streamable")]
        [System.ComponentModel.DefaultValueAttribute(YesNoT.No)]
        public YesNoT Streamable {
            get {
                return this.streamableField;
            }
            set {
                this.streamableField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("pVariable")]
        public List<ConverterTypePVariable> PVariable { get; private set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Constant")]
        public List<ConverterTypeConstant> Constant { get; private set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ConstantSpecified {
            get {
                return (this.Constant.Count != 0);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Extension")]
        public ExtensionType Extension { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ToolTip")]
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        public string ToolTip { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Description")]
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        public string Description { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DisplayName")]
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        public string DisplayName { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("pValue")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string PValue { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Unit")]
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        public string Unit { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Representation")]
        public FloatRepresentationT Representation { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RepresentationSpecified { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DisplayNotation")]
        public DisplayNotationT DisplayNotation { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisplayNotationSpecified { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DisplayPrecision")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        public string DisplayPrecision { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Visibility")]
        [System.ComponentModel.DefaultValueAttribute(VisibilityT.Beginner)]
        public VisibilityT Visibility {
            get {
                return this.visibilityField;
            }
            set {
                this.visibilityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DocuURL")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("http://.+")]
        public string DocuUrl { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("IsDeprecated")]
        [System.ComponentModel.DefaultValueAttribute(YesNoT.No)]
        public YesNoT IsDeprecated {
            get {
                return this.isDeprecatedField;
            }
            set {
                this.isDeprecatedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("EventID")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string EventId { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("ExposeStatic")]
        public YesNoT ExposeStatic { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExposeStaticSpecified { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Expression")]
        public List<ConverterTypeExpression> Expression { get; private set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExpressionSpecified {
            get {
                return (this.Expression.Count != 0);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FormulaTo")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        public string FormulaTo { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FormulaFrom")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        public string FormulaFrom { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("pIsAvailable")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsAvailable { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("pIsLocked")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsLocked { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("pBlockPolling")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string PBlockPolling { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ImposedAccessMode")]
        [System.ComponentModel.DefaultValueAttribute(AccessT.Rw)]
        public AccessT ImposedAccessMode {
            get {
                return this.imposedAccessModeField;
            }
            set {
                this.imposedAccessModeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Slope")]
        [System.ComponentModel.DefaultValueAttribute(SlopeT.Automatic)]
        public SlopeT Slope {
            get {
                return this.slopeField;
            }
            set {
                this.slopeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("IsLinear")]
        [System.ComponentModel.DefaultValueAttribute(YesNoT.No)]
        public YesNoT IsLinear {
            get {
                return this.isLinearField;
            }
            set {
                this.isLinearField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("MergePriority")]
        public MergePriorityT MergePriority { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MergePrioritySpecified { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string Name { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("NameSpace")]
        [System.ComponentModel.DefaultValueAttribute(NameSpaceT.Custom)]
        public NameSpaceT NameSpace {
            get {
                return this.nameSpaceField;
            }
            set {
                this.nameSpaceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("pError")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PError {
            get {
                return this.pErrorField;
            }
            private set {
                this.pErrorField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("pAlias")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string PAlias { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("pCastAlias")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string PCastAlias { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PErrorSpecified {
            get {
                return (this.PError.Count != 0);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PInvalidatorSpecified {
            get {
                return (this.PInvalidator.Count != 0);
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("pIsImplemented")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsImplemented { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PVariableSpecified {
            get {
                return (this.PVariable.Count != 0);
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private NameSpaceT nameSpaceField;

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<string> pErrorField;

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<string> pInvalidatorField;

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private YesNoT streamableField = YesNoT.No;

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private VisibilityT visibilityField;

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private AccessT imposedAccessModeField = AccessT.Rw;

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private YesNoT isDeprecatedField = YesNoT.No;

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private SlopeT slopeField = SlopeT.Automatic;

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private YesNoT isLinearField = YesNoT.No;

        /// <remarks/>
        public ConverterType() {
            this.pErrorField = new System.Collections.Generic.List<string>();
            this.pInvalidatorField = new System.Collections.Generic.List<string>();
            this.PVariable = new System.Collections.Generic.List<ConverterTypePVariable>();
            this.Constant = new System.Collections.Generic.List<ConverterTypeConstant>();
            this.Expression = new System.Collections.Generic.List<ConverterTypeExpression>();
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("ConverterTypePVariable", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    public class ConverterTypePVariable {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*((.Value)|(.Max)|(.Min)|(.Inc)|(.AccessMode)|(.Visibility)|(.C" +
            "achingMode)|(.Entry.[A-Za-z][0-9A-Za-z_]*))?")]
        public string Name { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value { get; set; }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("ConverterTypeConstant", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    public class ConverterTypeConstant {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string Name { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public float Value { get; set; }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("ConverterTypeExpression", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    public class ConverterTypeExpression {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string Name { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value { get; set; }
    }
}
