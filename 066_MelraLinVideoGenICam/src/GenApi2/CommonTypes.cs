namespace MelraLin.Video.GenICam.GenApi2
{
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System;
    using System.ComponentModel.DataAnnotations;
    /// <summary>
    /// Describes the representation of an integer.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("IntRepresentation_t", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    public enum IntRepresentationT {
        
        Linear,
        
        Logarithmic,
        
        Boolean,
        
        PureNumber,
        
        HexNumber,
        
        [System.Xml.Serialization.XmlEnumAttribute("IPV4Address")]
        Ipv4Address,

        [System.Xml.Serialization.XmlEnumAttribute("MACAddress")]
        MacAddress,
    }
    
    /// <summary>
    /// Describes the representation of a float.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("FloatRepresentation_t", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    public enum FloatRepresentationT {
        
        Linear,
        
        Logarithmic,
        
        PureNumber,
    }
    
    /// <summary>
    /// Describes the display notation of a float.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("DisplayNotation_t", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    public enum DisplayNotationT {
        
        Automatic,
        
        Fixed,
        
        Scientific,
    }
    
    /// <summary>
    /// Describes the length of a float.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("FloatLength_t", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    public enum FloatLengthT {
        
        [System.Xml.Serialization.XmlEnumAttribute("4")]
        Item4,
        
        [System.Xml.Serialization.XmlEnumAttribute("8")]
        Item8,
    }
    
    /// <summary>
    /// Describes whether this node is registered in the name space of a pre-defined interface layout.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("StandardNameSpace_t", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    public enum StandardNameSpaceT {
        
        /// <summary>
        /// This node is not registered in a standard name space.
        /// </summary>
        None,
        
        /// <summary>
        /// This node is registered in the Instrumentation Interface Industrial Digital Cameras name space.
        /// </summary>
        [System.Xml.Serialization.XmlEnumAttribute("IIDC")]
        Iidc,
        
        /// <summary>
        /// This node is registered in the Gigabit Ethernet Vision name space.
        /// </summary>
        [System.Xml.Serialization.XmlEnumAttribute("GEV")]
        Gev,
        
        /// <summary>
        /// This node is registered in the Camera Link name space.
        /// </summary>
        [System.Xml.Serialization.XmlEnumAttribute("CL")]
        Cl,
        
        /// <summary>
        /// This node is registered in the USB name space.
        /// </summary>
        [System.Xml.Serialization.XmlEnumAttribute("USB")]
        Usb,
    }
}
