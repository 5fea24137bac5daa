namespace MelraLin.Video.GenICam.GenApi;

using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

[System.Serializable()]
[System.Xml.Serialization.XmlTypeAttribute("ExtensionType", Namespace = "http://www.genicam.org/GenApi/Version_1_1")]
[Description("Content to custom extend a device description file. The extension entries are stripped away during pre-processing of the device description file.")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class ExtensionType
{

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    private List<XmlElement> _any;

    public ExtensionType()
    {
        _any = new List<XmlElement>();
    }

    [System.Xml.Serialization.XmlAnyElementAttribute()]
    public List<XmlElement> Any
    {
        get
        {
            return _any;
        }
        private set
        {
            _any = value;
        }
    }

    [XmlIgnoreAttribute]
    public bool AnySpecified
    {
        get
        {
            return this.Any.Count > 0;
        }
    }
}
