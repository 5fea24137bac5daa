using MelraLin.Video.GenICam.GenApi;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MelraLin.Video.GenICam.GenApi1
{
    [Serializable]
    [XmlType("IntegerType", Namespace = "http://www.genicam.org/GenApi/Version_1_0")]
    [GeneratedCode("XmlSchemaClassGenerator", "2.1.1057.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [DebuggerDisplay("{Name}")]
    public class IntegerType : IIntegerType, INodeElementTemplate, INodeAttributeTemplate, IValueType, ITypeEx
    {

        [XmlIgnore()] private NameSpaceT _nameSpace;

        [XmlIgnore()] private List<string> _pSelected;

        [XmlIgnore()] private VisibilityT _visibility;

        [XmlIgnore()] private AccessT _imposedAccessMode;

        [XmlIgnore()] private YesNoT _streamable;

        public IntegerType()
        {
            this._pSelected = new List<string>();
            this._imposedAccessMode = AccessT.Rw;
            this._streamable = YesNoT.No;
        }

        [XmlElement("Extension")]
        public ExtensionType Extension { get; set; }

        [MinLength(1)]
        [XmlElement("ToolTip")]
        public string ToolTip { get; set; }

        [MinLength(1)]
        [XmlElement("Description")]
        public string Description { get; set; }

        [XmlElement("DisplayName")]
        public string DisplayName { get; set; }

        [DefaultValue(VisibilityT.Beginner)]
        [XmlElement("Visibility")]
        public VisibilityT Visibility
        {
            get { return this._visibility; }
            set { this._visibility = value; }
        }

        [RegularExpression("([0-9A-Fa-f][0-9A-Fa-f])+")]
        [XmlElement("EventID")]
        public string EventId { get; set; }

        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pIsAvailable")]
        public string PIsAvailable { get; set; }

        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pIsLocked")]
        public string PIsLocked { get; set; }

        [DefaultValue(AccessT.Rw)]
        [XmlElement("ImposedAccessMode")]
        public AccessT ImposedAccessMode
        {
            get { return this._imposedAccessMode; }
            set { this._imposedAccessMode = value; }
        }

        [XmlElement("Max")]
        public string Max { get; set; }

        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pMax")]
        public string PMax { get; set; }

        [RegularExpression("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        [XmlElement("Inc")]
        public string Inc { get; set; }

        [XmlElement("Min")]
        public string Min { get; set; }

        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pMin")]
        public string PMin { get; set; }

        [XmlAttribute("MergePriority")]
        public MergePriorityT MergePriority { get; set; }

        [XmlIgnore()]
        public bool MergePrioritySpecified { get; set; }

        [DefaultValue(YesNoT.No)]
        [XmlElement("Streamable")]
        public YesNoT Streamable
        {
            get { return this._streamable; }
            set { this._streamable = value; }
        }

        [RegularExpression("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        [XmlElement("Value")]
        public string Value { get; set; }

        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pValue")]
        public string PValue { get; set; }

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

        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pAlias")]
        public string PAlias { get; set; }

        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pInc")]
        public string PInc { get; set; }

        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pIsImplemented")]
        public string PIsImplemented { get; set; }

        [XmlElement("Representation")]
        public RepresentationT Representation { get; set; }

        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pSelected")]
        public List<string> PSelected
        {
            get { return this._pSelected; }
            private set { this._pSelected = value; }
        }

        [XmlIgnore()]
        public bool PSelectedSpecified
        {
            get { return this.PSelected.Count != 0; }
        }

        [XmlIgnore()]
        public bool RepresentationSpecified { get; set; }
    }
}
