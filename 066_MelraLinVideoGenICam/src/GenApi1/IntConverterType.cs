/*
 * Maps a GenApi version 1.0 IntConverter node to and from XML through XmlSerializer, with each
 * public property bound to a child element or attribute in the schema namespace. The constructor
 * seeds the defaults that serialization relies on: an empty pVariable list for read items to be
 * added to, and Rw and No values that equal their DefaultValue attributes, so unchanged values are
 * left out when writing. Optional value-type members are paired with a Specified flag that the
 * serializer checks before writing them. The nested IntConverterTypePVariable type holds one named
 * pVariable element. The validation attributes take effect only when a DataAnnotations validator
 * is run over an instance.
 */
using MelraLin.Video.GenICam.GenApi;

namespace MelraLin.Video.GenICam.GenApi1
{


    /// <summary>
    /// Implements the shared GenApi node interfaces, so code typed against those interfaces can
    /// hold this version 1.0 node; the debugger shows an instance by its Name and steps over its
    /// members.
    /// </summary>
    [global::System.Serializable]
    [global::System.Xml.Serialization.XmlTypeAttribute("IntConverterType", Namespace="http://www.genicam.org/GenApi/Version_1_0")]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Diagnostics.DebuggerDisplayAttribute("{Name}")]
    public class IntConverterType : IIntConverterType, global::MelraLin.Video.GenICam.GenApi.INodeElementTemplate, global::MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate, global::MelraLin.Video.GenICam.GenApi.ITypeEx {
        
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        private global::MelraLin.Video.GenICam.GenApi.NameSpaceT _nameSpace;
        
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        private global::System.Collections.Generic.List<IntConverterTypePVariable> _pVariable;

        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        private global::MelraLin.Video.GenICam.GenApi.VisibilityT _visibility;

        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        private global::MelraLin.Video.GenICam.GenApi.AccessT _imposedAccessMode;

        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        private global::MelraLin.Video.GenICam.GenApi.YesNoT _streamable;
        
        /// <summary>
        /// Runs before XmlSerializer assigns any value read from XML, so every default set here
        /// survives unless the document supplies that element.
        /// </summary>
        public IntConverterType() {
            // The list must exist up front because PVariable has only a private setter; read
            // pVariable elements are appended to it, and a new instance starts with zero items
            // rather than null.
            this._pVariable = new global::System.Collections.Generic.List<IntConverterTypePVariable>();
            this._imposedAccessMode = MelraLin.Video.GenICam.GenApi.AccessT.Rw;
            // Parses "No" case-sensitively, which gives the same member as the YesNoT.No default
            // below, so a Streamable that is never changed is omitted on write.
            this._streamable = ((MelraLin.Video.GenICam.GenApi.YesNoT)(global::System.Enum.Parse(typeof(MelraLin.Video.GenICam.GenApi.YesNoT), "No", false)));
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute("Extension")]
        public MelraLin.Video.GenICam.GenApi.ExtensionType Extension {
            get;
            set;
        }
        
        /// <summary>
        /// MinLength(1) makes a validator reject an empty string, but a null ToolTip passes, and
        /// the element is simply not written.
        /// </summary>
        [global::System.ComponentModel.DataAnnotations.MinLength(1)]
        [global::System.Xml.Serialization.XmlElementAttribute("ToolTip")]
        public string ToolTip {
            get;
            set;
        }
        
        [global::System.ComponentModel.DataAnnotations.MinLength(1)]
        [global::System.Xml.Serialization.XmlElementAttribute("Description")]
        public string Description {
            get;
            set;
        }

        [global::System.Xml.Serialization.XmlElementAttribute("DisplayName")]
        public string DisplayName {
            get;
            set;
        }
        
        [global::System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.VisibilityT.Beginner)]
        [global::System.Xml.Serialization.XmlElementAttribute("Visibility")]
        public MelraLin.Video.GenICam.GenApi.VisibilityT Visibility {
            get {
                return this._visibility;
            }
            set {
                this._visibility = value;
            }
        }
        
        /// <summary>
        /// Whole-string match of hex digit pairs: "0A1F" passes, while "ABC" fails because it has
        /// an odd number of digits.
        /// </summary>
        [global::System.ComponentModel.DataAnnotations.RegularExpression("([0-9A-Fa-f][0-9A-Fa-f])+")]
        [global::System.Xml.Serialization.XmlElementAttribute("EventID")]
        public string EventId {
            get;
            set;
        }
        
        /// <summary>
        /// Same identifier rule as the other p-references and Name: a letter, then letters, digits
        /// or underscores, so "Gain_1" passes and "1Gain" or "Gain-1" fails.
        /// </summary>
        [global::System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [global::System.Xml.Serialization.XmlElementAttribute("pAlias")]
        public string PAlias {
            get;
            set;
        }
        
        [global::System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.YesNoT.No)]
        [global::System.Xml.Serialization.XmlElementAttribute("Streamable")]
        public MelraLin.Video.GenICam.GenApi.YesNoT Streamable {
            get {
                return this._streamable;
            }
            set {
                this._streamable = value;
            }
        }
        
        /// <summary>
        /// Each repeated pVariable child element becomes one item here, in document order.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute("pVariable")]
        public global::System.Collections.Generic.List<IntConverterTypePVariable> PVariable {
            get {
                return this._pVariable;
            }
            private set {
                this._pVariable = value;
            }
        }
        
        /// <summary>
        /// Required rejects both null and empty strings when validated; the serializer itself will
        /// still read a document that lacks FormulaTo or FormulaFrom.
        /// </summary>
        [global::System.ComponentModel.DataAnnotations.Required]
        [global::System.Xml.Serialization.XmlElementAttribute("FormulaTo")]
        public string FormulaTo {
            get;
            set;
        }
        
        [global::System.ComponentModel.DataAnnotations.Required]
        [global::System.Xml.Serialization.XmlElementAttribute("FormulaFrom")]
        public string FormulaFrom {
            get;
            set;
        }
        
        [global::System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [global::System.Xml.Serialization.XmlElementAttribute("pIsAvailable")]
        public string PIsAvailable {
            get;
            set;
        }
        
        [global::System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [global::System.Xml.Serialization.XmlElementAttribute("pIsLocked")]
        public string PIsLocked {
            get;
            set;
        }
        
        [global::System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.AccessT.Rw)]
        [global::System.Xml.Serialization.XmlElementAttribute("ImposedAccessMode")]
        public MelraLin.Video.GenICam.GenApi.AccessT ImposedAccessMode {
            get {
                return this._imposedAccessMode;
            }
            set {
                this._imposedAccessMode = value;
            }
        }
        
        /// <summary>
        /// Written as an attribute only when MergePrioritySpecified is true, since the enum
        /// otherwise always has some value.
        /// </summary>
        [global::System.Xml.Serialization.XmlAttributeAttribute("MergePriority")]
        public MelraLin.Video.GenICam.GenApi.MergePriorityT MergePriority {
            get;
            set;
        }
        
        /// <summary>
        /// Must be set to true by a caller for MergePriority to be written; when reading, the
        /// serializer sets it to true only if the attribute was present.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MergePrioritySpecified {
            get;
            set;
        }
        
        /// <summary>
        /// Required and pattern-checked like the references, so a validator rejects both an empty
        /// name and one that starts with a digit.
        /// </summary>
        [global::System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [global::System.ComponentModel.DataAnnotations.Required]
        [global::System.Xml.Serialization.XmlAttributeAttribute("Name")]
        public string Name {
            get;
            set;
        }
        
        [global::System.ComponentModel.DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.NameSpaceT.Custom)]
        [global::System.Xml.Serialization.XmlAttributeAttribute("NameSpace")]
        public MelraLin.Video.GenICam.GenApi.NameSpaceT NameSpace {
            get {
                return this._nameSpace;
            }
            set {
                this._nameSpace = value;
            }
        }

        [global::System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [global::System.Xml.Serialization.XmlElementAttribute("pIsImplemented")]
        public string PIsImplemented {
            get;
            set;
        }
        
        [global::System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [global::System.Xml.Serialization.XmlElementAttribute("pValue")]
        public string PValue {
            get;
            set;
        }
        
        /// <summary>
        /// Computed and read-only, so it cannot be set by hand; it follows the list contents
        /// instead.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PVariableSpecified {
            get {
                // An empty list gives false and a list with one or more items gives true, so
                // adding a PVariable item is enough to have pVariable elements written.
                return this.PVariable.Count != 0;
            }
        }
        
        [global::System.ComponentModel.DataAnnotations.MinLength(1)]
        [global::System.Xml.Serialization.XmlElementAttribute("Unit")]
        public string Unit {
            get;
            set;
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute("Representation")]
        public RepresentationT Representation {
            get;
            set;
        }
        
        /// <summary>
        /// Representation is written only while this is true; a document that contains
        /// Representation sets it to true on read.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RepresentationSpecified {
            get;
            set;
        }
        
        [global::System.ComponentModel.DataAnnotations.Required]
        [global::System.Xml.Serialization.XmlElementAttribute("Slope")]
        public MelraLin.Video.GenICam.GenApi.SlopeT Slope {
            get;
            set;
        }
    }
    
    /// <summary>
    /// Holds one pVariable child of an IntConverter node and has no defaults to seed, so it needs
    /// no constructor.
    /// </summary>
    [global::System.Serializable]
    [global::System.Xml.Serialization.XmlTypeAttribute("IntConverterTypePVariable", Namespace="http://www.genicam.org/GenApi/Version_1_0")]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public class IntConverterTypePVariable {
        
        [global::System.ComponentModel.DataAnnotations.Required]
        [global::System.Xml.Serialization.XmlAttributeAttribute("Name")]
        public string Name {
            get;
            set;
        }
        
        /// <summary>
        /// Takes the element's text content, while Name comes from its attribute; for an element
        /// with a Name attribute and text, both properties are filled from that one element.
        /// </summary>
        [global::System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get;
            set;
        }
    }
}
