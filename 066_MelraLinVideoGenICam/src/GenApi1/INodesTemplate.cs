namespace MelraLin.Video.GenICam.GenApi1
{
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    
    /// <summary>
    /// Defines the version, includes all nodes and pNode elements.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    public interface INodesTemplate
    {
        
        /// <summary>
        /// Gets or sets the AdvFeatureLock.
        /// </summary>
        System.Collections.Generic.List<DcamLockType> AdvFeatureLock
        {
            get;
        }

        /// <summary>
        /// Gets or sets the Boolean.
        /// </summary>
        System.Collections.Generic.List<BooleanType> Boolean
        {
            get;
        }

        /// <summary>
        /// Gets or sets the Category.
        /// </summary>
        System.Collections.Generic.List<CategoryType> Category
        {
            get;
        }

        /// <summary>
        /// Gets or sets the Command.
        /// </summary>
        System.Collections.Generic.List<CommandType> Command
        {
            get;
        }

        /// <summary>
        /// Gets or sets the Converter.
        /// </summary>
        System.Collections.Generic.List<ConverterType> Converter
        {
            get;
        }

        /// <summary>
        /// Gets or sets the EnumEntry.
        /// </summary>
        System.Collections.Generic.List<EnumEntryType> EnumEntry
        {
            get;
        }

        /// <summary>
        /// Gets or sets the Enumeration.
        /// </summary>
        System.Collections.Generic.List<EnumerationType> Enumeration
        {
            get;
        }

        /// <summary>
        /// Gets or sets the Float.
        /// </summary>
        System.Collections.Generic.List<FloatType> Float
        {
            get;
        }

        /// <summary>
        /// Gets or sets the FloatReg.
        /// </summary>
        System.Collections.Generic.List<FloatRegType> FloatReg
        {
            get;
        }

        /// <summary>
        /// Gets or sets the Group.
        /// </summary>
        System.Collections.Generic.List<GroupType> Group
        {
            get;
        }

        /// <summary>
        /// Gets or sets the IntConverter.
        /// </summary>
        System.Collections.Generic.List<IntConverterType> IntConverter
        {
            get;
        }

        /// <summary>
        /// Gets or sets the Integer.
        /// </summary>
        System.Collections.Generic.List<IntegerType> Integer
        {
            get;
        }

        /// <summary>
        /// Gets or sets the IntKey.
        /// </summary>
        System.Collections.Generic.List<IntKeyType> IntKey
        {
            get;
        }

        /// <summary>
        /// Gets or sets the IntReg.
        /// </summary>
        System.Collections.Generic.List<IntRegType> IntReg
        {
            get;
        }

        /// <summary>
        /// Gets or sets the IntSwissKnife.
        /// </summary>
        System.Collections.Generic.List<SwissKnifeType> IntSwissKnife
        {
            get;
        }

        /// <summary>
        /// Gets or sets the MaskedIntReg.
        /// </summary>
        System.Collections.Generic.List<MaskedIntRegType> MaskedIntReg
        {
            get;
        }

        /// <summary>
        /// Gets or sets the Node.
        /// </summary>
        System.Collections.Generic.List<NodeType> Node
        {
            get;
        }

        /// <summary>
        /// Gets or sets the Port.
        /// </summary>
        System.Collections.Generic.List<PortType> Port
        {
            get;
        }

        /// <summary>
        /// Gets or sets the Register.
        /// </summary>
        System.Collections.Generic.List<RegisterType> Register
        {
            get;
        }

        /// <summary>
        /// Gets or sets the SmartFeature.
        /// </summary>
        System.Collections.Generic.List<SmartFeatureAdrType> SmartFeature
        {
            get;
        }

        /// <summary>
        /// Gets or sets the StringReg.
        /// </summary>
        System.Collections.Generic.List<StringRegType> StringReg
        {
            get;
        }

        /// <summary>
        /// Gets or sets the StructReg.
        /// </summary>
        System.Collections.Generic.List<StructRegType> StructReg
        {
            get;
        }

        /// <summary>
        /// Gets or sets the SwissKnife.
        /// </summary>
        System.Collections.Generic.List<SwissKnifeType> SwissKnife
        {
            get;
        }

        /// <summary>
        /// Gets or sets the TextDesc.
        /// </summary>
        System.Collections.Generic.List<TextDescType> TextDesc
        {
            get;
        }
    }
}
