using Gen = MelraLin.Video.GenICam.GenApi;
using System.Collections.Generic;
using LiquidTechnologies.XmlObjects.Attribution;
#pragma warning disable CS1591



#region Start of extensions block 1

#endregion End of extensions block 1

namespace MelraLin.Video.GenICam.GenApi1
{

	/// *Represents the abstract base type for all integer types.*
	[LxSimpleComplexTypeDefinition("IntegerType", "http://www.genicam.org/GenApi/Version_1_0")]
	[System.Diagnostics.DebuggerDisplay("{Name}")]
	public class IntegerTypeCt : Gen.IIntegerTypeCt
	{

		/// *The name of the node from the point of view of the application.*
		[LxAttribute("Name", "", LxValueType.Value, XsdType.String, Required = true, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
		public string Name { get; set; } = "";



		/// *The description of the element.*
		[LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]

		public string Description { get; set; }

		/// *The name of the node in a possibly truncated version. This name can be shown in
		///                     limited space GUIs.*
		[LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1)]

		public string DisplayName { get; set; }

		/// *The event identifier.*
		[LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"([0-9A-Fa-f][0-9A-Fa-f])+")]

		public string EventID { get; set; }

		/// *Extension for Custom auto generated files that extend standard standard types
		/// with more functionality or information. *
		[LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 1)]

		public ExtensionTypeCt Extension { get; set; }

		/// *The access mode that may be contradictory in their impose meaning with the
		///                     node itself. The purpose of this access mode is to grant a GenApi client
		///                     specific privileges with regard to this node.*
		[LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumerationValue, XsdType.Token, Default = "RW", MinOccurs = 0, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse)]

		public Access_TEnum? ImposedAccessMode { get; set; }

		/// *The increment between valid values.*
		[LxElementValue("Inc", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"(0[xX][0-9A-Fa-f]+)|[0-9]+")]

		public string Inc { get; set; }

		/// *The maximum valid value.*
		[LxElementValue("Max", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.Long, MinOccurs = 0, MaxOccurs = 1)]

		public System.Numerics.BigInteger? Max { get; set; }

		/// <summary>
		/// Optional attribute with no declared default, so the property stays null when the XML
		/// omits it; callers must treat null as "not given" rather than as any particular priority.
		/// Unlike NameSpace, it has no whitespace-collapse rule.
		/// </summary>
		[LxAttribute("MergePriority", "", LxValueType.EnumerationValue, XsdType.Token)]

		public MergePriority_T1Enum? MergePriority { get; set; }

		/// *The minimum valid value.*
		[LxElementValue("Min", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.Long, MinOccurs = 0, MaxOccurs = 1)]

		public System.Numerics.BigInteger? Min { get; set; }

		/// *The namespace of this element.*
		[LxAttribute("NameSpace", "", LxValueType.EnumerationValue, XsdType.Token, Default = "Custom", WhiteSpace = WhiteSpaceType.Collapse)]

		public NameSpace_TEnum? NameSpace_ { get; set; }

		/// *A name that references a biased value fetching node.*
		[LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]

		public string PAlias { get; set; }

		/// *A name that references a node that notifies the increment.*
		[LxElementValue("pInc", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]

		public string PInc { get; set; }

		/// *A name that references a node that notifies whether its value is available.*
		[LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]

		public string PIsAvailable { get; set; }

		/// *A name that references a node that notifies whether its value is implemented.*
		[LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]

		public string PIsImplemented { get; set; }

		/// *A name that references a node that notifies whether it is currently locked.*
		[LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]

		public string PIsLocked { get; set; }

		/// *A name that references a node that notifies the maximum valid value.*
		[LxElementValue("pMax", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]

		public string PMax { get; set; }

		/// *A name that references a node that notifies the minimum valid value.*
		[LxElementValue("pMin", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]

		public string PMin { get; set; }

		/// *Zero or more selectors.*
		[LxElementValue("pSelected", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]

		public List<string> PSelecteds { get; } = new List<string>();

		/// *A name that references a node that notifies the current value.*
		[LxElementValue("pValue", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]

		public string PValue { get; set; }

		/// *Representation of the node. If set this node may be shown as a slider or as a
		///                     list box, depending on the representation. If not given it will be deducted
		///                     from max and min value and/or from the increment. *
		[LxElementValue("Representation", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumerationValue, XsdType.Token, MinOccurs = 0, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse)]

		public Representation_TEnum? Representation { get; set; }

		/// *This node can be streamed. Meaning you can use it inside ChunkFeatures (Yes) or
		///                     not (No)*
		[LxElementValue("Streamable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumerationValue, XsdType.Token, Default = "No", MinOccurs = 0, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse)]

		public YesNo_TEnum? Streamable { get; set; }

		/// *The tool tip of the element. *
		[LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]

		public string ToolTip { get; set; }

		/// *A static value.*
		[LxElementValue("Value", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]

		public string Value1 { get; set; }

		/// *Should this node be written in the feature file.*
		[LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumerationValue, XsdType.Token, Default = "Beginner", MinOccurs = 0, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse)]

		public Visibility_TEnum? Visibility { get; set; }



		#pragma warning disable 108, 114

		#region Start of extensions block 2

		#endregion End of extensions block 2

		#pragma warning restore 108, 114
	} // End of class IntegerTypeCt



	/// *The association of a value and a symbolic name (i.e. the entry of an enumeration)*
	[LxSimpleComplexTypeDefinition("IntKeyType", "http://www.genicam.org/GenApi/Version_1_0")]
	[System.Diagnostics.DebuggerDisplay("{Name}")]
	public class IntKeyTypeCt
	{

		/// *The name of the entry.*
		[LxAttribute("Name", "", LxValueType.Value, XsdType.String, Required = true, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
		public string Name { get; set; } = "";



		/// <summary>
		/// Same rule as on the integer type: the attribute is optional and has no default, so a key
		/// entry read without it keeps MergePriority null.
		/// </summary>
		[LxAttribute("MergePriority", "", LxValueType.EnumerationValue, XsdType.Token)]

		public MergePriority_T1Enum? MergePriority { get; set; }

		/// *The namespace of this element.*
		[LxAttribute("NameSpace", "", LxValueType.EnumerationValue, XsdType.Token, Default = "Custom", WhiteSpace = WhiteSpaceType.Collapse)]

		public NameSpace_TEnum? NameSpace_ { get; set; }



		/// *The value of the entry.*
		[LxElementValue("Key", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 1, MaxOccurs = 1, Pattern = @"(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]

		public string Key { get; set; } = "";

		/// *The parameter for GenApi internal IEEE-1212 parser.*
		[LxElementValue("p1212Parser", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 1, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]

		public string P1212Parser { get; set; } = "";



		#pragma warning disable 108, 114

		#region Start of extensions block 2

		#endregion End of extensions block 2

		#pragma warning restore 108, 114
	} // End of class IntKeyTypeCt



	/// *Corresponds to a technology where the GenApi client can directly read from or
	///                     write to integral values of 8, 16, 32 or 64 bits in size, e.g. where a GenApi
	///                     client can directly access an FPGA register.*
	[LxSimpleComplexTypeDefinition("IntRegType", "http://www.genicam.org/GenApi/Version_1_0")]
	[System.Diagnostics.DebuggerDisplay("{Name}")]
	public class IntRegTypeCt : Gen.IIntRegTypeCt, Gen.ITypeCtInvalidators
	{

		/// *The name of the node from the point of view of the application.*
		[LxAttribute("Name", "", LxValueType.Value, XsdType.String, Required = true, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
		public string Name { get; set; } = "";

		/// *Address of the register this node is reading from/writing to*
		[LxElementValue("Address", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = @"(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]

		public List<string> Addresses { get; } = new List<string>();

		/// *Specifies when the register may be read from*
		[LxElementValue("AccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumerationValue, XsdType.Token, Default = "RO", MinOccurs = 1, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse)]
		public Access_TEnum AccessMode { get; set; }

		/// *Specifies whether the register is cachable or not. Mode is the definition of
		///                     caching mode: NoCache : Read and write accesses always go directly to the
		///                     underlying device.WriteThrough: Values are cached on read and on write.
		///                     Only the write access goes up the graph. Subsequent read accesses may
		///                     just return the cached value.*
		[LxElementValue("Cachable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumerationValue, XsdType.Token, Default = "WriteThrough", MinOccurs = 0, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse)]

		public CachingMode_TEnum? Cachable { get; set; }

		/// *The description of the element.*
		[LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]

		public string Description { get; set; }

		/// *The name of the node in a possibly truncated version. This name can be shown in
		///                     limited space GUIs.*
		[LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1)]

		public string DisplayName { get; set; }

		/// *Endianess (byte order) of the register*
		[LxElementValue("Endianess", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumerationValue, XsdType.Token, Default = "LittleEndian", MinOccurs = 1, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse)]
		public Endianess_TEnum Endianess { get; set; }

		/// *The event identifier.*
		[LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"([0-9A-Fa-f][0-9A-Fa-f])+")]

		public string EventID { get; set; }

		/// *Extension for Custom auto generated files that extend standard standard types
		/// with more functionality or information. *
		[LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 1)]

		public ExtensionTypeCt Extension { get; set; }

		/// *The access mode that may be contradictory in their impose meaning with the
		///                     node itself. The purpose of this access mode is to grant a GenApi client
		///                     specific privileges with regard to this node.*
		[LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumerationValue, XsdType.Token, Default = "RW", MinOccurs = 0, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse)]

		public Access_TEnum? ImposedAccessMode { get; set; }

		/// *Length (in bytes) of the register*
		[LxElementValue("Length", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.Int, MinOccurs = 0, MaxOccurs = 1)]

		public System.Numerics.BigInteger? Length { get; set; }

		/// <summary>
		/// Optional and without a default, as on the other integer types; null means the attribute
		/// was absent from the register entry.
		/// </summary>
		[LxAttribute("MergePriority", "", LxValueType.EnumerationValue, XsdType.Token)]

		public MergePriority_T1Enum? MergePriority { get; set; }

		/// *The namespace of this element.*
		[LxAttribute("NameSpace", "", LxValueType.EnumerationValue, XsdType.Token, Default = "Custom", WhiteSpace = WhiteSpaceType.Collapse)]

		public NameSpace_TEnum? NameSpace_ { get; set; }

		/// <summary>
		/// Names of nodes that supply address parts, read in document order; zero or more are
		/// allowed. The list is created empty and exposed without a setter, so it is never null and
		/// loading only appends to it. This list is kept apart from the literal Addresses and from
		/// PIndexes, so a consumer must combine all three to get the full set of address sources.
		/// Each name must match the node-name pattern: a letter first, then letters, digits or
		/// underscores.
		/// </summary>
		[LxElementValue("pAddress", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]

		public List<string> PAddresses { get; } = new List<string>();

		/// *With this element an aliased integer register is characterized - this means a
		///                     register with a biased value fetched from another node. The referenced
		///                     node is hereafter referred to as the alias.*
		[LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]

		public string PAlias { get; set; }

		/// *A name that references a node that notifies whether its value is available.*
		[LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]

		public string PIsAvailable { get; set; }

		/// *A name that references a node that notifies whether its value is implemented.*
		[LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]

		public string PIsImplemented { get; set; }

		/// *A name that references a node that notifies whether it is currently locked.*
		[LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]

		public string PIsLocked { get; set; }

		/// *A name that references a node that notifies the length.*
		[LxElementValue("pLength", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]

		public string PLength { get; set; }

		/// *The polling time for an asynchronous integer ValueNode*
		[LxElementValue("PollingTime", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.UnsignedInt, MinOccurs = 0, MaxOccurs = 1)]

		public System.Numerics.BigInteger? PollingTime { get; set; }

		/// *Zero or more addresses. If specified, an indexing argument is used to access the
		///                     register.*
		[LxElementRef(MinOccurs = 0, MaxOccurs = int.MaxValue)]
		public List<PIndexElm> PIndexes { get; } = new List<PIndexElm>();

		/// *The invalidators that this node depends on (for example the Width and Height of
		///                     an image). Note that this information is specific for the device and
		///                     cannot be generically determined.*
		[LxElementValue("pInvalidator", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]

		public List<string> PInvalidators { get; } = new List<string>();

		/// *The port of the IntRegNode which is used to access the associated entity*
		[LxElementValue("pPort", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 1, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]

		public string PPort { get; set; } = "";

		/// *Zero or more selectors.*
		[LxElementValue("pSelected", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]

		public List<string> PSelecteds { get; } = new List<string>();

		/// *A name that references a node that notifies the current value.*
		[LxElementValue("pValue", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]

		public string PValue { get; set; }

		/// *Representation of the node. If set this node may be shown as a slider or as a
		///                     list box, depending on the representation. If not given it will be deducted
		///                     from max and min value and/or from the increment. *
		[LxElementValue("Representation", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumerationValue, XsdType.Token, MinOccurs = 0, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse)]

		public Representation_TEnum? Representation { get; set; }

		/// <summary>
		/// Inline IntSwissKnife elements nested in the register, zero or more, kept in document
		/// order. Each one is a full SwissKnifeTypeCt object rather than a name reference, unlike
		/// the p-prefixed links above. Like the other lists, it is created empty and has no setter,
		/// so an entry without swiss knives yields an empty list, not null.
		/// </summary>
		[LxElementCt("IntSwissKnife", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = int.MaxValue)]
		public List<SwissKnifeTypeCt> IntSwissKnives { get; } = new List<SwissKnifeTypeCt>();

		/// *Defines whether integer read from the register shall be sign-extended or not*
		[LxElementValue("Sign", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumerationValue, XsdType.Token, Default = "Unsigned", MinOccurs = 1, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse)]
		public Sign_TEnum Sign { get; set; } = Sign_TEnum.Unsigned;

		/// *This node can be streamed. Meaning you can use it inside ChunkFeatures (Yes)  or
		///                     not (No)*
		[LxElementValue("Streamable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumerationValue, XsdType.Token, Default = "No", MinOccurs = 0, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse)]

		public YesNo_TEnum? Streamable { get; set; }

		/// *The tool tip of the element. *
		[LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.String, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]

		public string ToolTip { get; set; }

		/// *Should this node be written in the feature file.*
		[LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumerationValue, XsdType.Token, Default = "Beginner", MinOccurs = 0, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse)]

		public Visibility_TEnum? Visibility { get; set; }



		#pragma warning disable 108, 114

		/// *Addresses*
		[LxSimpleElementDefinition("pIndex", "http://www.genicam.org/GenApi/Version_1_0", ElementScopeType.LocalElement)]
		public class PIndexElm
		{

			/// *Address of the register*
			[LxAttribute("Offset", "", LxValueType.Value, XsdType.String, Required = true, Pattern = @"(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
			public string Offset { get; set; } = "";

			/// *A static address.*
			[LxValue(LxValueType.Value, XsdType.String)]

			public string Value { get; set; } = "";

		} // End of class PIndexElm

		#region Start of extensions block 2

		#endregion End of extensions block 2

		#pragma warning restore 108, 114
	} // End of class IntRegTypeCt
} // End of default namespace



#region Start of extensions block 3
#endregion End of extensions block 3
#pragma warning restore CS1591
