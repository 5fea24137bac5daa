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
    [XmlType("IntRegType", Namespace = "http://www.genicam.org/GenApi/Version_1_0")]
    [GeneratedCode("XmlSchemaClassGenerator", "2.1.1057.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [DebuggerDisplay("{Name}")]
    public class IntRegType : IIntRegType, IRegisterElementTemplate, INodeElementTemplate, INodeInvalidators, INodeAttributeTemplate, ITypeEx, IRegisterElementTemplate1
    {

        [XmlIgnore()] private AccessT _accessMode;

        [XmlIgnore()] private List<string> _address;

        [XmlIgnore()] private CachingModeT _cachable;

        [XmlIgnore()] private EndianessT _endianess;

        [XmlIgnore()] private List<SwissKnifeType> _intSwissKnife;

        [XmlIgnore()] private NameSpaceT _nameSpace;

        [XmlIgnore()] private List<string> _pAddress;

        [XmlIgnore()] private List<RegisterElementTemplatePIndex> _pIndex;

        [XmlIgnore()] private List<string> _pInvalidator;

        [XmlIgnore()] private List<string> _pSelected;

        [XmlIgnore()] private VisibilityT _visibility;

        [XmlIgnore()] private AccessT _imposedAccessMode;

        [XmlIgnore()] private SignT _sign;

        [XmlIgnore()] private YesNoT _streamable;

        public IntRegType()
        {
            this._address = new List<string>();
            this._intSwissKnife = new List<SwissKnifeType>();
            this._pAddress = new List<string>();
            this._pIndex = new List<RegisterElementTemplatePIndex>();
            this._pInvalidator = new List<string>();
            this._pSelected = new List<string>();
            this._imposedAccessMode = AccessT.Rw;
            this._sign = SignT.Unsigned;
            this._streamable = YesNoT.No;
        }

        [XmlElement("Length")]
        public string Length { get; set; }

        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pLength")]
        public string PLength { get; set; }

        [Required()]
        [XmlElement("AccessMode")]
        public AccessT AccessMode
        {
            get { return this._accessMode; }
            set { this._accessMode = value; }
        }

        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pAlias")]
        public string PAlias { get; set; }

        [DefaultValue(YesNoT.No)]
        [XmlElement("Streamable")]
        public YesNoT Streamable
        {
            get { return this._streamable; }
            set { this._streamable = value; }
        }

        [RegularExpression("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        [XmlElement("Address")]
        public List<string> Address
        {
            get { return this._address; }
            private set { this._address = value; }
        }

        [XmlIgnore()]
        public bool AddressSpecified
        {
            get { return this.Address.Count != 0; }
        }

        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [Required()]
        [XmlElement("pPort")]
        public string PPort { get; set; }

        [DefaultValue(CachingModeT.WriteThrough)]
        [XmlElement("Cachable")]
        public CachingModeT Cachable
        {
            get { return this._cachable; }
            set { this._cachable = value; }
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

        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pInvalidator")]
        public List<string> PInvalidator
        {
            get { return this._pInvalidator; }
            private set { this._pInvalidator = value; }
        }

        [Required()]
        [XmlElement("Sign")]
        public SignT Sign
        {
            get { return this._sign; }
            set { this._sign = value; }
        }

        [Required()]
        [XmlElement("Endianess")]
        public EndianessT Endianess
        {
            get { return this._endianess; }
            set { this._endianess = value; }
        }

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

        [XmlElement("IntSwissKnife")]
        public List<SwissKnifeType> IntSwissKnife
        {
            get { return this._intSwissKnife; }
            private set { this._intSwissKnife = value; }
        }

        [XmlIgnore()]
        public bool IntSwissKnifeSpecified
        {
            get { return this.IntSwissKnife.Count != 0; }
        }

        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        [XmlElement("pAddress")]
        public List<string> PAddress
        {
            get { return this._pAddress; }
            private set { this._pAddress = value; }
        }

        [XmlElement("pIndex")]
        public List<RegisterElementTemplatePIndex> PIndex
        {
            get { return this._pIndex; }
            private set { this._pIndex = value; }
        }

        [XmlAttribute("MergePriority")]
        public MergePriorityT MergePriority { get; set; }

        [XmlIgnore()]
        public bool MergePrioritySpecified { get; set; }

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

        [XmlIgnore()]
        public bool PAddressSpecified
        {
            get { return this.PAddress.Count != 0; }
        }

        [XmlIgnore()]
        public bool PIndexSpecified
        {
            get { return this.PIndex.Count != 0; }
        }

        [XmlElement("PollingTime")]
        public string PollingTime { get; set; }

        [XmlIgnore()]
        public bool PInvalidatorSpecified
        {
            get { return this.PInvalidator.Count != 0; }
        }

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
