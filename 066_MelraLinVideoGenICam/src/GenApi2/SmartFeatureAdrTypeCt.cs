/*
 * Maps a GenApi SmartFeatureAdrType XML element onto a plain C# object for the LiquidTechnologies
 * XmlObjects serializer. It carries the same attribute-based XML bindings as RegisterTypeCt but
 * with a smaller set of members, and unlike RegisterTypeCt it implements no interface. Properties
 * do no checking of their own: optional single values are nullable and repeatable elements are
 * get-only lists that start empty.
 */
using LiquidTechnologies.XmlObjects.Attribution;

namespace MelraLin.Video.GenICam.GenApi2
{
    using System;
    using System.Collections.Generic;
    using LiquidTechnologies.XmlObjects;

    [LxSimpleComplexTypeDefinition("SmartFeatureAdrType", "http://www.genicam.org/GenApi/Version_1_1")]
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class SmartFeatureAdrTypeCt
    {
        [LxAttribute("ExposeStatic", "", LxValueType.Enum, XsdType.XsdToken, WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? ExposeStatic { get; set; }

        [LxAttribute("MergePriority", "", LxValueType.Enum, XsdType.XsdToken)]
        public MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority { get; set; }

        [LxAttribute("NameSpace", "", LxValueType.Enum, XsdType.XsdToken, Default = @"Custom", WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ { get; set; }

        [LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PIsAvailable { get; set; }

        [LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PIsImplemented { get; set; }

        /// <summary>
        /// Unlike RegisterTypeCt.Addresses, the decimal form here has no minus sign, so "-4" fails
        /// while "12" and "0x0C" match.
        /// </summary>
        [LxElementValue("Address", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = @"(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        public List<string> Addresses { get; } = new List<string>();

        /// <summary>
        /// FeatureID is required exactly once and has no pattern, so any string fits the schema. It
        /// starts as "" rather than null.
        /// </summary>
        [LxElementValue("FeatureID", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 1, MaxOccurs = 1)]
        public string FeatureID { get; set; } = "";

        [LxElementCt("IntSwissKnife", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<IntSwissKnifeTypeCt> IntSwissKnives { get; } = new List<IntSwissKnifeTypeCt>();

        [LxAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string Name { get; set; } = "";

        [LxElementValue("pAddress", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PAddresses { get; } = new List<string>();

        /// <summary>
        /// PPort is required once and shares the identifier pattern with Name, so the initial ""
        /// must be replaced with a name such as "Device".
        /// </summary>
        [LxElementValue("pPort", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 1, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PPort { get; set; } = "";
    }
}
