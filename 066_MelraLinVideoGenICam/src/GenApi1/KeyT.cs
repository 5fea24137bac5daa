using MelraLin.Video.GenICam.GenApi;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MelraLin.Video.GenICam.GenApi1
{
    [Serializable]
    [XmlType("Key_t", Namespace = "http://www.genicam.org/GenApi/Version_1_0")]
    [GeneratedCode("XmlSchemaClassGenerator", "2.1.1057.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    public class KeyT
    {

        [XmlIgnore()] private NameSpaceT _nameSpace;

        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [Required()]
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [DefaultValue(NameSpaceT.Custom)]
        [XmlAttribute("NameSpace")]
        public NameSpaceT NameSpace
        {
            get { return this._nameSpace; }
            set { this._nameSpace = value; }
        }

        [RegularExpression("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        [XmlText()]
        public string Value { get; set; }
    }
}
