#pragma warning disable 1591

namespace MelraLin.Video.GenICam.GenApi2 {
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Uno-directional formula interpreter
    /// </summary>
    [System.ComponentModel.DescriptionAttribute("Uno-directional formula interpreter")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    [System.Diagnostics.DebuggerDisplayAttribute("{Name}")]
    public class IntSwissKnifeType : MelraLin.Video.GenICam.GenApi.IIntSwissKnifeType, MelraLin.Video.GenICam.GenApi.ISwissKnifeType, MelraLin.Video.GenICam.GenApi.INodeElementTemplate, MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate, MelraLin.Video.GenICam.GenApi.ITypeEx, MelraLin.Video.GenICam.GenApi.INodeInvalidators, INodeElementTemplate2, INodeAttributeTemplate2 {
        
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
        private MelraLin.Video.GenICam.GenApi.YesNoT _streamable = MelraLin.Video.GenICam.GenApi.YesNoT.No;
        
        /// <summary>
        /// Flags a IIntSwissKnife node as valid for inclusion in the device streaming protocol.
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
        private System.Collections.Generic.List<IntSwissKnifeTypePVariable> _pVariable;
        
        /// <summary>
        /// Reference to node that provides the value for the variable,read value only once when executing, adds implicit node dependency
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("pVariable")]
        public System.Collections.Generic.List<IntSwissKnifeTypePVariable> PVariable {
            get {
                return this._pVariable;
            }
            private set {
                this._pVariable = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<IntSwissKnifeTypeConstant> _constant;
        
        /// <summary>
        /// Value for a static variable
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Constant")]
        public System.Collections.Generic.List<IntSwissKnifeTypeConstant> Constant {
            get {
                return this._constant;
            }
            private set {
                this._constant = value;
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether the Constant property is specified. This property is part of the framework's infrastructure and is used to support strict XML-schema compliance.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ConstantSpecified {
            get {
                return (this.Constant.Count != 0);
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
        private MelraLin.Video.GenICam.GenApi.YesNoT _isDeprecated = MelraLin.Video.GenICam.GenApi.YesNoT.No;
        
        /// <summary>
        /// Flags a deprecated node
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
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<IntSwissKnifeTypeExpression> _expression;
        
        /// <summary>
        /// Replacement expression for a custom node functionality
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Expression")]
        public System.Collections.Generic.List<IntSwissKnifeTypeExpression> Expression {
            get {
                return this._expression;
            }
            private set {
                this._expression = value;
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether the Expression property is specified. This property is part of the framework's infrastructure and is used to support strict XML-schema compliance.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExpressionSpecified {
            get {
                return (this.Expression.Count != 0);
            }
        }
        
        /// <summary>
        /// Formula definition
        /// </summary>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.Xml.Serialization.XmlElementAttribute("Formula")]
        public string Formula {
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
        /// Reference to an IInteger/IFloat node for exposing a static value via a cast functionality.
        /// </summary>
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("pCastAlias")]
        public string PCastAlias {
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
        /// Gets a value indicating whether the PVariable property is specified. This property is part of the framework's infrastructure and is used to support strict XML-schema compliance.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PVariableSpecified {
            get {
                return (this.PVariable.Count != 0);
            }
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
        
        /// <summary>
        /// Gets a value indicating whether the Representation property is specified. This property is part of the framework's infrastructure and is used to support strict XML-schema compliance.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RepresentationSpecified {
            get;
            set;
        }
        
        public IntSwissKnifeType() {
            this._pError = new System.Collections.Generic.List<string>();
            this._pInvalidator = new System.Collections.Generic.List<string>();
            this._pVariable = new System.Collections.Generic.List<IntSwissKnifeTypePVariable>();
            this._constant = new System.Collections.Generic.List<IntSwissKnifeTypeConstant>();
            this._expression = new System.Collections.Generic.List<IntSwissKnifeTypeExpression>();
        }
    }
}

#pragma warning restore 1591
