#pragma warning disable 1591

namespace MelraLin.Video.GenICam.GenApi2 {
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Accesses an Integer entry in a IEEE1212 configuration ROM address block
    /// </summary>
    [System.ComponentModel.DescriptionAttribute("Accesses an Integer entry in a IEEE1212 configuration ROM address block")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    [System.Diagnostics.DebuggerDisplayAttribute("{Name}")]
    public class IntKeyType : INodeAttributeTemplate2, MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate {
        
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
        /// Pmax name of a P1212Parser node
        /// </summary>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        [System.Xml.Serialization.XmlElementAttribute("p1212Parser")]
        public string P1212Parser {
            get;
            set;
        }
        
        /// <summary>
        /// 1212 key value of this entry
        /// </summary>
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        [System.Xml.Serialization.XmlElementAttribute("Key")]
        public string Key {
            get;
            set;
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
    }
}

#pragma warning restore 1591
