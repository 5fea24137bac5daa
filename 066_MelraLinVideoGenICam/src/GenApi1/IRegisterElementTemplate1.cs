namespace MelraLin.Video.GenICam.GenApi1
{
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using MelraLin.Video.GenICam.GenApi;
    /// <summary>
    /// Lists the elements which are common to all register nodes with a pLength element.
    /// 
    /// A register node defines the memory access.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    public interface IRegisterElementTemplate1 : IRegisterElementTemplate, INodeElementTemplate, INodeInvalidators
    {
        
        /// <summary>
        /// Gets or sets the PIndex.
        /// </summary>
        List<RegisterElementTemplatePIndex> PIndex
        {
            get;
        }
        
        /// <summary>
        /// Gets or set the SwissKnife. In this case the name is duplicated, because one SchemaType is 
        /// derived from another. There seems to be no way to avoid this.
        /// </summary>
        List<SwissKnifeType> IntSwissKnife
        {
            get;
        }
    }
}
