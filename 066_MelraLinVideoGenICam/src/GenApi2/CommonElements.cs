namespace MelraLin.Video.GenICam.GenApi2
{
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using MelraLin.Video.GenICam.GenApi;
    
    /// <summary>
    /// Lists the attributes which are common to all nodes.
    /// </summary>
    [System.ComponentModel.DescriptionAttribute("Lists the attributes which are common to all nodes.")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    public interface INodeAttributeTemplate2 : INodeAttributeTemplate
    {
        
        /// <summary>
        /// Gets or sets the ExposeStatic.
        /// </summary>
        YesNoT ExposeStatic
        {
            get;
            set;
        }
    }
    
    /// <summary>
    /// Lists the elements which are common to (nearly) all nodes.
    /// 
    /// 	This element type is abstract, which means that there must be concrete element type(s) which substitute one or more
    /// 	of the elements defined in this element type.
    /// </summary>
    [System.ComponentModel.DescriptionAttribute("Lists the elements which are common to (nearly) all nodes.")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    public interface INodeElementTemplate2 : INodeElementTemplate
    {
        
        /// <summary>
        /// A text that describes the usage of this node briefly.
        /// </summary>
        [MinLength(1)]
        string Description
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the DisplayName.
        /// </summary>
        [MinLength(1)]
        string DisplayName
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the DocuURL.
        /// </summary>
        [RegularExpression("http://.+")]
        string DocuUrl
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the IsDeprecated.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(YesNoT.No)]
        YesNoT IsDeprecated
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the PBlockPolling.
        /// </summary>
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        string? PBlockPolling
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the PCastAlias.
        /// </summary>
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        string? PCastAlias
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the PError.
        /// </summary>
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        System.Collections.Generic.List<string> PError
        {
            get;
        }
    }
    
    /// <summary>
    /// Lists the elements which are common to all register nodes with a pLength element.
    /// 
    /// A register node defines the memory access.
    /// </summary>
    [System.ComponentModel.DescriptionAttribute("Lists the elements which are common to all register nodes with a pLength element")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    public interface IRegisterElementTemplate2 : IRegisterElementTemplate, INodeElementTemplate, INodeInvalidators
    {
        
        /// <summary>
        /// Gets or sets the AccessMode. This is an addition to the Version 1_0.
        /// 
        /// EXAMPLE: 
        /// <Integer Name="Gain">
        ///   <Description>Gain in dB</Description>
        ///   <pIsAvailable>visible</pIsAvailable>
        ///   <pIsWritable>writegain</pIsWritable>    <!-- dynamic writability -->
        ///   <pRegister>reggain</pRegister>
        /// </Integer>
        /// <Register Name="reggain">
        ///   <pAddress>0x100</pAddress>
        ///   <Length>4</Length>
        ///   <AccessMode>RO</AccessMode>                    <!-- only static writability -->
        /// </Register>
        /// </summary>
        AccessT AccessMode
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the Address.
        /// <Address> and <pAddress> are lists (cg:ListProperty) of X such that:
        /// - n Address elements (value) and n+1 pAddress elements (pValue, pIndex) are required.
        /// </summary>
        [RegularExpression("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        System.Collections.Generic.List<string> Address
        {
            get;
        }
        
        /// <summary>
        /// Gets or sets the Cachable.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(CachingModeT.WriteThrough)]
        CachingModeT Cachable
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the IntSwissKnife.
        /// </summary>
        System.Collections.Generic.List<IntSwissKnifeType> IntSwissKnife
        {
            get;
        }
        
        /// <summary>
        /// Gets or sets the Length.
        /// </summary>
        [RegularExpression("(0[xX][0-9A-Fa-f]+)|[1-9][0-9]*")]
        string? Length
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the PAddress.
        /// </summary>
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        System.Collections.Generic.List<string> PAddress
        {
            get;
        }
        
        /// <summary>
        /// Gets or sets the PIndex.
        /// </summary>
        System.Collections.Generic.List<PIndexType> PIndex
        {
            get;
        }
        
        /// <summary>
        /// Gets or sets the PInvalidator.
        /// This is an addition to the Version 1_0.
        /// </summary>
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        System.Collections.Generic.List<string> PInvalidator
        {
            get;
        }
        
        /// <summary>
        /// Gets or sets the PLength.
        /// </summary>
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        string? PLength
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the PollingTime. Hint: Note that the PollingTime element of the Port node is added to
        /// the cumulative polling time flag. 
        /// 
        /// For example, <nNode>.PollingTime = 30, <nPort>.PollingTime = 20;
        /// The combined value is 50.
        /// </summary>
        [RegularExpression("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        string? PollingTime
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the PPort.
        /// </summary>
        [RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
        string? PPort
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the Streamable.
        /// </summary>
        [System.ComponentModel.DefaultValueAttribute(YesNoT.No)]
        YesNoT Streamable
        {
            get;
            set;
        }
    }
}
