namespace MelraLin.Video.GenICam.GenApi2
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("pIndexType", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    public class PIndexType {
        
        [System.Xml.Serialization.XmlAttributeAttribute("Offset")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        public string Offset {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("pOffset")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string POffset {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlTextAttribute()]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("[A-Za-z][0-9A-Za-z_]*")]
        public string Value {
            get;
            set;
        }
    }
}
