/*
 * Maps a GenApi Version 1.1 "GroupType" XML element onto a C# object through Liquid XML
 * attribution attributes. A group has a required Comment attribute and may hold any number of
 * child node definitions of each kind. Each kind is collected into its own typed list, for example
 * Float elements into FloatTypeCt instances. Because Groups holds GroupTypeCt itself, groups can
 * nest to any depth.
 */
using System.Collections.Generic;
using System.Diagnostics;

using LiquidTechnologies.XmlObjects.Attribution;

namespace MelraLin.Video.GenICam.GenApi2 {
    /// <summary>
    /// The debugger shows Comment, because this type has no Name property.
    /// </summary>
    [LxSimpleComplexTypeDefinition("GroupType", "http://www.genicam.org/GenApi/Version_1_1")]
    [DebuggerDisplay("{Comment}")]
    public class GroupTypeCt {

        /// <summary>
        /// Every list here is get-only and created empty at construction, so it is never null, and
        /// a MaxOccurs of int.MaxValue makes it unbounded. Element names do not always match the
        /// class names: AdvFeatureLock maps to DcamLockTypeCt, and SmartFeature maps to
        /// SmartFeatureAdrTypeCt.
        /// </summary>
        [LxElementCt("AdvFeatureLock", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<DcamLockTypeCt> AdvFeatureLocks { get; } = new List<DcamLockTypeCt>();
        [LxElementCt("Boolean", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<BooleanTypeCt> Booleans { get; } = new List<BooleanTypeCt>();
        [LxElementCt("Category", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<CategoryTypeCt> Categories { get; } = new List<CategoryTypeCt>();
        [LxElementCt("Command", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<CommandTypeCt> Commands { get; } = new List<CommandTypeCt>();
        /// <summary>
        /// Comment is the only attribute mapped on a group. It is unqualified and required, and the
        /// initializer keeps a new instance from holding null.
        /// </summary>
        [LxAttribute("Comment", "", LxValueType.Value, XsdType.XsdString, Required = true)]
        public string Comment { get; set; } = "";
        [LxElementCt("ConfRom", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<ConfRomTypeCt> ConfRoms { get; } = new List<ConfRomTypeCt>();
        [LxElementCt("Converter", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<ConverterTypeCt> Converters { get; } = new List<ConverterTypeCt>();
        /// <summary>
        /// The XML element is Enumeration, and the property name keeps its trailing underscore.
        /// </summary>
        [LxElementCt("Enumeration", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<EnumerationTypeCt> Enumerations_ { get; } = new List<EnumerationTypeCt>();
        [LxElementCt("FloatReg", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<FloatRegTypeCt> FloatRegs { get; } = new List<FloatRegTypeCt>();
        /// <summary>
        /// Each Float child element becomes one FloatTypeCt in this list.
        /// </summary>
        [LxElementCt("Float", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<FloatTypeCt> Floats { get; } = new List<FloatTypeCt>();
        /// <summary>
        /// This is a recursive mapping: each nested group carries its own full set of lists. A
        /// group with no children has empty lists at every level.
        /// </summary>
        [LxElementCt("Group", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<GroupTypeCt> Groups { get; } = new List<GroupTypeCt>();
        [LxElementCt("IntConverter", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<IntConverterTypeCt> IntConverters { get; } = new List<IntConverterTypeCt>();
        [LxElementCt("Integer", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<IntegerTypeCt> Integers { get; } = new List<IntegerTypeCt>();
        [LxElementCt("IntKey", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<IntKeyTypeCt> IntKeys { get; } = new List<IntKeyTypeCt>();
        [LxElementCt("IntReg", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<IntRegTypeCt> IntRegs { get; } = new List<IntRegTypeCt>();
        [LxElementCt("IntSwissKnife", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<IntSwissKnifeTypeCt> IntSwissKnives { get; } = new List<IntSwissKnifeTypeCt>();
        [LxElementCt("MaskedIntReg", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<MaskedIntRegTypeCt> MaskedIntRegs { get; } = new List<MaskedIntRegTypeCt>();
        /// <summary>
        /// Generic Node elements are kept separately from the typed node kinds listed around them.
        /// </summary>
        [LxElementCt("Node", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<NodeTypeCt> Nodes { get; } = new List<NodeTypeCt>();
        [LxElementCt("Port", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<PortTypeCt> Ports { get; } = new List<PortTypeCt>();
        [LxElementCt("Register", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<RegisterTypeCt> Registers { get; } = new List<RegisterTypeCt>();
        [LxElementCt("SmartFeature", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<SmartFeatureAdrTypeCt> SmartFeatures { get; } = new List<SmartFeatureAdrTypeCt>();
        [LxElementCt("StringReg", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<StringRegTypeCt> StringRegs { get; } = new List<StringRegTypeCt>();
        [LxElementCt("String", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<StringTypeCt> Strings { get; } = new List<StringTypeCt>();
        [LxElementCt("StructReg", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<StructRegTypeCt> StructRegs { get; } = new List<StructRegTypeCt>();
        [LxElementCt("SwissKnife", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<SwissKnifeTypeCt> SwissKnives { get; } = new List<SwissKnifeTypeCt>();
        /// <summary>
        /// TextDesc is the last child kind. A group containing only a Comment leaves all of these
        /// lists empty.
        /// </summary>
        [LxElementCt("TextDesc", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<TextDescTypeCt> TextDescs { get; } = new List<TextDescTypeCt>();
    }
}
