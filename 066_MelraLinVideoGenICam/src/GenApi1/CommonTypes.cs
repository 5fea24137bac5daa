namespace MelraLin.Video.GenICam.GenApi1
{
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System;
    using System.ComponentModel.DataAnnotations;
    /// <summary>
    /// Describes the representation of a value.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("Representation_t", Namespace="http://www.genicam.org/GenApi/Version_1_0")]
    public enum RepresentationT {
        
        Linear,
        
        Logarithmic,
        
        Boolean,
        
        PureNumber,
        
        HexNumber,
    }
    
    /// <summary>
    /// Describes whether this node is registered in the name space of a pre-defined interface layout.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("StandardNameSpace_t", Namespace="http://www.genicam.org/GenApi/Version_1_0")]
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
    }
}
