#pragma warning disable CS1591

namespace MelraLin.Video.GenICam.GenApi1
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerDisplayAttribute("{Name}")]
    [System.Xml.Serialization.XmlTypeAttribute("MaskedIntRegType", Namespace = "http://www.genicam.org/GenApi/Version_1_0")]
    public class MaskedIntRegType : MelraLin.Video.GenICam.GenApi.IMaskedIntRegType, MelraLin.Video.GenICam.GenApi.INodeElementTemplate, MelraLin.Video.GenICam.GenApi.ITypeEx, MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate, MelraLin.Video.GenICam.GenApi.INodeInvalidators, IRegisterElementTemplate1, MelraLin.Video.GenICam.GenApi.IRegisterElementTemplate
    {
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.AccessT _accessMode;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<string> _address;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.CachingModeT _cachable;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.EndianessT _endianess;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<MelraLin.Video.GenICam.GenApi1.SwissKnifeType> _intSwissKnife;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.NameSpaceT _nameSpace;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<string> _pAddress;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<MelraLin.Video.GenICam.GenApi1.RegisterElementTemplatePIndex> _pIndex;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<string> _pInvalidator;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.Generic.List<string> _pSelected;
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.AccessT _imposedAccessMode = MelraLin.Video.GenICam.GenApi.AccessT.Rw;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.VisibilityT _visibility;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.SignT _sign = MelraLin.Video.GenICam.GenApi.SignT.Unsigned;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.YesNoT _streamable = MelraLin.Video.GenICam.GenApi.YesNoT.No;

        public MaskedIntRegType()
        {
            this._address = new System.Collections.Generic.List<string>();
            this._intSwissKnife = new System.Collections.Generic.List<MelraLin.Video.GenICam.GenApi1.SwissKnifeType>();
            this._pAddress = new System.Collections.Generic.List<string>();
            this._pIndex = new System.Collections.Generic.List<MelraLin.Video.GenICam.GenApi1.RegisterElementTemplatePIndex>();
            this._pInvalidator = new System.Collections.Generic.List<string>();
            this._pSelected = new System.Collections.Generic.List<string>();
        }

        [System.Xml.Serialization.XmlElementAttribute("Length")]
        public string Length { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("pLength")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PLength { get; set; }
        [System.Xml.Serialization.XmlElementAttribute("AccessMode")]
        [System.ComponentModel.DataAnnotations.Required()]
        public MelraLin.Video.GenICam.GenApi.AccessT AccessMode
        {
            get
            {
                return this._accessMode;
            }
            set
            {
                this._accessMode = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("pAlias")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PAlias { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Streamable")]
        [System.ComponentModel.DefaultValue(MelraLin.Video.GenICam.GenApi.YesNoT.No)]
        public MelraLin.Video.GenICam.GenApi.YesNoT Streamable
        {
            get
            {
                return this._streamable;
            }
            set
            {
                this._streamable = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Address")]
        [System.ComponentModel.DataAnnotations.RegularExpression("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        public System.Collections.Generic.List<string> Address
        {
            get
            {
                return this._address;
            }
            private set
            {
                this._address = value;
            }
        }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AddressSpecified
        {
            get
            {
                return (this.Address.Count != 0);
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Cachable")]
        [System.ComponentModel.DefaultValue(MelraLin.Video.GenICam.GenApi.CachingModeT.WriteThrough)]
        public MelraLin.Video.GenICam.GenApi.CachingModeT Cachable
        {
            get
            {
                return this._cachable;
            }
            set
            {
                this._cachable = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("PollingTime")]
        public string PollingTime { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("pInvalidator")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public System.Collections.Generic.List<string> PInvalidator
        {
            get
            {
                return this._pInvalidator;
            }
            private set
            {
                this._pInvalidator = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Bit")]
        public string Bit { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("pPort")]
        [System.ComponentModel.DataAnnotations.Required()]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PPort { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Extension")]
        public MelraLin.Video.GenICam.GenApi.ExtensionType Extension { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("ToolTip")]
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        public string ToolTip { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Description")]
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        public string Description { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("DisplayName")]
        public string DisplayName { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("MSB")]
        public string Msb { get; set; }


        [System.Xml.Serialization.XmlElementAttribute("Sign")]
        [System.ComponentModel.DefaultValue(MelraLin.Video.GenICam.GenApi.SignT.Unsigned)]
        public MelraLin.Video.GenICam.GenApi.SignT Sign
        {
            get
            {
                return this._sign;
            }
            set
            {
                this._sign = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Endianess")]
        [System.ComponentModel.DataAnnotations.Required()]
        public MelraLin.Video.GenICam.GenApi.EndianessT Endianess
        {
            get
            {
                return this._endianess;
            }
            set
            {
                this._endianess = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Visibility")]
        [System.ComponentModel.DefaultValue(MelraLin.Video.GenICam.GenApi.VisibilityT.Beginner)]
        public MelraLin.Video.GenICam.GenApi.VisibilityT Visibility
        {
            get
            {
                return this._visibility;
            }
            set
            {
                this._visibility = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("EventID")]
        [System.ComponentModel.DataAnnotations.RegularExpression("([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string EventId { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("pIsAvailable")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsAvailable { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("pIsLocked")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsLocked { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("ImposedAccessMode")]
        [System.ComponentModel.DefaultValue(MelraLin.Video.GenICam.GenApi.AccessT.Rw)]
        public MelraLin.Video.GenICam.GenApi.AccessT ImposedAccessMode
        {
            get
            {
                return this._imposedAccessMode;
            }
            set
            {
                this._imposedAccessMode = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("IntSwissKnife")]
        public System.Collections.Generic.List<MelraLin.Video.GenICam.GenApi1.SwissKnifeType> IntSwissKnife
        {
            get
            {
                return this._intSwissKnife;
            }
            private set
            {
                this._intSwissKnife = value;
            }
        }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IntSwissKnifeSpecified
        {
            get
            {
                return (this.IntSwissKnife.Count != 0);
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("pAddress")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public System.Collections.Generic.List<string> PAddress
        {
            get
            {
                return this._pAddress;
            }
            private set
            {
                this._pAddress = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("pIndex")]
        public System.Collections.Generic.List<MelraLin.Video.GenICam.GenApi1.RegisterElementTemplatePIndex> PIndex
        {
            get
            {
                return this._pIndex;
            }
            private set
            {
                this._pIndex = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("LSB")]
        public string Lsb { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("MergePriority")]
        public MelraLin.Video.GenICam.GenApi.MergePriorityT MergePriority { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MergePrioritySpecified { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        [System.ComponentModel.DataAnnotations.Required()]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("NameSpace")]
        [System.ComponentModel.DefaultValue(MelraLin.Video.GenICam.GenApi.NameSpaceT.Custom)]
        public MelraLin.Video.GenICam.GenApi.NameSpaceT NameSpace
        {
            get
            {
                return this._nameSpace;
            }
            set
            {
                this._nameSpace = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PAddressSpecified
        {
            get
            {
                return (this.PAddress.Count != 0);
            }
        }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PIndexSpecified
        {
            get
            {
                return (this.PIndex.Count != 0);
            }
        }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PInvalidatorSpecified
        {
            get
            {
                return (this.PInvalidator.Count != 0);
            }
        }
        [System.Xml.Serialization.XmlElementAttribute("pIsImplemented")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsImplemented { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("pSelected")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public System.Collections.Generic.List<string> PSelected
        {
            get
            {
                return this._pSelected;
            }
            private set
            {
                this._pSelected = value;
            }
        }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PSelectedSpecified
        {
            get
            {
                return (this.PSelected.Count != 0);
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RepresentationSpecified { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerDisplayAttribute("{Name}")]
    [System.Xml.Serialization.XmlTypeAttribute("NodeType", Namespace = "http://www.genicam.org/GenApi/Version_1_0")]
    public class NodeType : MelraLin.Video.GenICam.GenApi.INodeElementTemplate, MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate
    {
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.NameSpaceT _nameSpace;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.VisibilityT _visibility;

        [System.Xml.Serialization.XmlElementAttribute("Extension")]
        public MelraLin.Video.GenICam.GenApi.ExtensionType Extension { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("ToolTip")]
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        public string ToolTip { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Description")]
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        public string Description { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("DisplayName")]
        public string DisplayName { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Visibility")]
        [System.ComponentModel.DefaultValue(MelraLin.Video.GenICam.GenApi.VisibilityT.Beginner)]
        public MelraLin.Video.GenICam.GenApi.VisibilityT Visibility
        {
            get
            {
                return this._visibility;
            }
            set
            {
                this._visibility = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("EventID")]
        [System.ComponentModel.DataAnnotations.RegularExpression("([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string EventId { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("pIsAvailable")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsAvailable { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("pIsLocked")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsLocked { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("ImposedAccessMode")]
        [System.ComponentModel.DefaultValue(MelraLin.Video.GenICam.GenApi.AccessT.Rw)]
        public MelraLin.Video.GenICam.GenApi.AccessT ImposedAccessMode
        {
            get
            {
                return this._imposedAccessMode;
            }
            set
            {
                this._imposedAccessMode = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("MergePriority")]
        public MelraLin.Video.GenICam.GenApi.MergePriorityT MergePriority { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MergePrioritySpecified { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        [System.ComponentModel.DataAnnotations.Required()]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("NameSpace")]
        [System.ComponentModel.DefaultValue(MelraLin.Video.GenICam.GenApi.NameSpaceT.Custom)]
        public MelraLin.Video.GenICam.GenApi.NameSpaceT NameSpace
        {
            get
            {
                return this._nameSpace;
            }
            set
            {
                this._nameSpace = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("pAlias")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PAlias { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("pIsImplemented")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsImplemented { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.AccessT _imposedAccessMode = MelraLin.Video.GenICam.GenApi.AccessT.Rw;
    }


    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerDisplayAttribute("{Name}")]
    [System.Xml.Serialization.XmlTypeAttribute("PortType", Namespace = "http://www.genicam.org/GenApi/Version_1_0")]
    public class PortType : MelraLin.Video.GenICam.GenApi.INodeElementTemplate, MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate
    {

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.NameSpaceT _nameSpace;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.AccessT _imposedAccessMode = MelraLin.Video.GenICam.GenApi.AccessT.Rw;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.VisibilityT _visibility;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private MelraLin.Video.GenICam.GenApi.YesNoT _swapEndianess = MelraLin.Video.GenICam.GenApi.YesNoT.No;
        [System.Xml.Serialization.XmlElementAttribute("ImposedAccessMode")]
        [System.ComponentModel.DefaultValue(MelraLin.Video.GenICam.GenApi.AccessT.Rw)]
        public MelraLin.Video.GenICam.GenApi.AccessT ImposedAccessMode
        {
            get
            {
                return this._imposedAccessMode;
            }
            set
            {
                this._imposedAccessMode = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("pAlias")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PAlias { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("ChunkID")]
        [System.ComponentModel.DataAnnotations.RegularExpression("([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string ChunkId { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Extension")]
        public MelraLin.Video.GenICam.GenApi.ExtensionType Extension { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("ToolTip")]
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        public string ToolTip { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Description")]
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        public string Description { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("DisplayName")]
        public string DisplayName { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Visibility")]
        [System.ComponentModel.DefaultValue(MelraLin.Video.GenICam.GenApi.VisibilityT.Beginner)]
        public MelraLin.Video.GenICam.GenApi.VisibilityT Visibility
        {
            get
            {
                return this._visibility;
            }
            set
            {
                this._visibility = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("EventID")]
        [System.ComponentModel.DataAnnotations.RegularExpression("([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string EventId { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("pIsAvailable")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsAvailable { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("pIsLocked")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsLocked { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("MergePriority")]
        public MelraLin.Video.GenICam.GenApi.MergePriorityT MergePriority { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MergePrioritySpecified { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        [System.ComponentModel.DataAnnotations.Required()]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("NameSpace")]
        [System.ComponentModel.DefaultValue(MelraLin.Video.GenICam.GenApi.NameSpaceT.Custom)]
        public MelraLin.Video.GenICam.GenApi.NameSpaceT NameSpace
        {
            get
            {
                return this._nameSpace;
            }
            set
            {
                this._nameSpace = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("pChunkID")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PChunkId { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("pIsImplemented")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsImplemented { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("SwapEndianess")]
        [System.ComponentModel.DefaultValue(MelraLin.Video.GenICam.GenApi.YesNoT.No)]
        public MelraLin.Video.GenICam.GenApi.YesNoT SwapEndianess
        {
            get
            {
                return this._swapEndianess;
            }
            set
            {
                this._swapEndianess = value;
            }
        }
    }


}
