namespace MelraLin.Video.GenICam.GenApi2
{
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using MelraLin.Video.GenICam.GenApi;


    /// <summary>
    /// Describes a port of the device: the access point through which register nodes read and write.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerDisplayAttribute("{Name}")]
    [XmlTypeAttribute("PortType", Namespace = "http://www.genicam.org/GenApi/Version_1_1")]
    public class PortType : INodeElementTemplate2, INodeAttributeTemplate2
    {
        [XmlAttributeAttribute("Name")]
        [System.ComponentModel.DataAnnotations.Required()]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string Name { get; set; }

        [XmlAttributeAttribute("NameSpace")]
        [System.ComponentModel.DefaultValue(NameSpaceT.Custom)]
        public NameSpaceT NameSpace { get; set; } = NameSpaceT.Custom;

        [XmlAttributeAttribute("MergePriority")]
        public MergePriorityT MergePriority { get; set; }

        [XmlIgnoreAttribute()]
        public bool MergePrioritySpecified { get; set; }

        [XmlAttributeAttribute("ExposeStatic")]
        public YesNoT ExposeStatic { get; set; }

        [XmlIgnoreAttribute()]
        public bool ExposeStaticSpecified { get; set; }

        [XmlElementAttribute("Extension")]
        public ExtensionType Extension { get; set; }

        [XmlElementAttribute("ToolTip")]
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        public string ToolTip { get; set; }

        [XmlElementAttribute("Description")]
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        public string Description { get; set; }

        [XmlElementAttribute("DisplayName")]
        [System.ComponentModel.DataAnnotations.MinLength(1)]
        public string DisplayName { get; set; }

        [XmlElementAttribute("Visibility")]
        [System.ComponentModel.DefaultValue(VisibilityT.Beginner)]
        public VisibilityT Visibility { get; set; } = VisibilityT.Beginner;

        [XmlElementAttribute("DocuURL")]
        [System.ComponentModel.DataAnnotations.RegularExpression("http://.+")]
        public string DocuUrl { get; set; }

        [XmlElementAttribute("IsDeprecated")]
        [System.ComponentModel.DefaultValue(YesNoT.No)]
        public YesNoT IsDeprecated { get; set; } = YesNoT.No;

        [XmlElementAttribute("EventID")]
        [System.ComponentModel.DataAnnotations.RegularExpression("([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string EventId { get; set; }

        [XmlElementAttribute("pIsImplemented")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsImplemented { get; set; }

        [XmlElementAttribute("pIsAvailable")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsAvailable { get; set; }

        [XmlElementAttribute("pIsLocked")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PIsLocked { get; set; }

        [XmlElementAttribute("pBlockPolling")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PBlockPolling { get; set; }

        [XmlElementAttribute("ImposedAccessMode")]
        [System.ComponentModel.DefaultValue(AccessT.Rw)]
        public AccessT ImposedAccessMode { get; set; } = AccessT.Rw;

        [XmlElementAttribute("pError")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PError { get; private set; } = new List<string>();

        [XmlIgnoreAttribute()]
        public bool PErrorSpecified => PError.Count != 0;

        [XmlElementAttribute("pAlias")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PAlias { get; set; }

        [XmlElementAttribute("pCastAlias")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PCastAlias { get; set; }

        [XmlElementAttribute("ChunkID")]
        [System.ComponentModel.DataAnnotations.RegularExpression("([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string ChunkId { get; set; }

        [XmlElementAttribute("pChunkID")]
        [System.ComponentModel.DataAnnotations.RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        public string PChunkId { get; set; }

        [XmlElementAttribute("SwapEndianess")]
        [System.ComponentModel.DefaultValue(YesNoT.No)]
        public YesNoT SwapEndianess { get; set; } = YesNoT.No;
    }
}
