/*
 * Maps two element types and one simple-content type from the GenApi version 1.0 XML schema onto
 * plain C# classes, with LiquidTechnologies attributes on each property declaring its XML name,
 * namespace, occurrence count, value type, pattern and schema default. A StructRegTypeCt holds any
 * number of StructEntryTypeCt children in StructEntries, and SwissKnifeConversion_TCt pairs a
 * required Input attribute with text content. Optional single elements become nullable properties
 * that stay null until set, repeating elements become getter-only lists created empty, and
 * required strings start as the empty string so they are never null. No shared state or call order
 * is involved: the classes only carry data.
 */
namespace MelraLin.Video.GenICam.GenApi1
{
   using System.Numerics;

   using MelraLin.Video.GenICam.GenApi;

   /// <summary>
   /// Property names and value types follow the StructEntryType schema type, and the debugger shows
   /// Name because it is the one required attribute here. Every element is optional except that
   /// Name must be present.
   /// </summary>
   [LiquidTechnologies.XmlObjects.Attribution.LxSimpleComplexTypeDefinitionAttribute("StructEntryType", "http://www.genicam.org/GenApi/Version_1_0")]
   [System.Diagnostics.DebuggerDisplay("{Name}")]
   public class StructEntryTypeCt : IStructEntryTypeCt
   {
      /// <summary>
      /// MinOccurs 0 is why this is nullable: a missing AccessMode element leaves null. Unlike
      /// StructRegTypeCt.AccessMode, no schema default is declared here.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("AccessMode", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enumeration, LiquidTechnologies.XmlObjects.Attribution.XsdType.NMTOKEN, MinOccurs = 0, MaxOccurs = 1, WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Trim)]
      public Access_TEnum? AccessMode { get; set; }

      /// <summary>
      /// Integer maps to BigInteger, so values beyond the range of long are kept exactly rather
      /// than overflowing.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Bit", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.Integer, MinOccurs = 0, MaxOccurs = 1)]
      public BigInteger? Bit { get; set; }

      /// <summary>
      /// The schema default WriteThrough lives only in the attribute; the property has no
      /// initializer, so a new instance holds null, not WriteThrough, and readers must apply the
      /// default themselves.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Cachable", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enumeration, LiquidTechnologies.XmlObjects.Attribution.XsdType.NMTOKEN, MinOccurs = 0, MaxOccurs = 1, Default = @"WriteThrough", WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Trim)]
      public CachingMode_TEnum? Cachable { get; set; }

      /// <summary>
      /// No MinLength is declared here, so an empty Description element is allowed, unlike the
      /// Description of StructRegTypeCt, which requires at least one character.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Description", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, MinOccurs = 0, MaxOccurs = 1)]
      public string? Description { get; set; }

      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("DisplayName", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, MinOccurs = 0, MaxOccurs = 1)]
      public string? DisplayName { get; set; }

      [LiquidTechnologies.XmlObjects.Attribution.LxElementCtAttribute("Extension", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 1)]
      public ExtensionTypeCt? Extension { get; set; }

      /// <summary>
      /// LSB, MSB and Bit are three separate optional integers; the class does not check them
      /// against each other, so a maintainer must not assume any ordering between them.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("LSB", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.Integer, MinOccurs = 0, MaxOccurs = 1)]
      public BigInteger? LSB { get; set; }

      /// <summary>
      /// The empty namespace string makes MergePriority an unqualified XML attribute, not a
      /// GenApi-namespaced element. It declares no default and no whitespace trimming, unlike
      /// NameSpace_.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("MergePriority", "", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enumeration, LiquidTechnologies.XmlObjects.Attribution.XsdType.NMTOKEN)]
      public MergePriority_T1Enum? MergePriority { get; set; }

      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("MSB", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.Integer, MinOccurs = 0, MaxOccurs = 1)]
      public BigInteger? MSB { get; set; }

      /// <summary>
      /// The trailing underscore in NameSpace_ separates the property from the XML attribute name
      /// NameSpace. The declared default Custom is again not applied by the property itself, which
      /// starts as null.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("NameSpace", "", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enumeration, LiquidTechnologies.XmlObjects.Attribution.XsdType.NMTOKEN, Default = @"Custom", WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Trim)]
      public NameSpace_TEnum? NameSpace_ { get; set; }

      /// <summary>
      /// The pattern requires a letter followed by letters, digits or underscores, so "Gain_1"
      /// matches and "1Gain" or "Gain-1" do not. Each p-prefixed string property here holds such a
      /// name as plain text; nothing in this class resolves it.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
      public string? PIsAvailable { get; set; }

      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
      public string? PIsImplemented { get; set; }

      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pIsLocked", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
      public string? PIsLocked { get; set; }

      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("PollingTime", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.Integer, MinOccurs = 0, MaxOccurs = 1)]
      public BigInteger? PollingTime { get; set; }

      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Sign", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enumeration, LiquidTechnologies.XmlObjects.Attribution.XsdType.NMTOKEN, MinOccurs = 0, MaxOccurs = 1, Default = @"Unsigned", WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Trim)]
      public Sign_TEnum? Sign { get; set; }

      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Streamable", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enumeration, LiquidTechnologies.XmlObjects.Attribution.XsdType.NMTOKEN, MinOccurs = 0, MaxOccurs = 1, Default = @"No", WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Trim)]
      public YesNo_TEnum? Streamable { get; set; }

      /// <summary>
      /// MinLength 1 rejects an empty ToolTip at the schema level, while a missing one leaves null.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("ToolTip", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
      public string? ToolTip { get; set; }

      /// <summary>
      /// As with Cachable, the Beginner default is declared but not assigned, so null here means
      /// the element was absent.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Visibility", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enumeration, LiquidTechnologies.XmlObjects.Attribution.XsdType.NMTOKEN, MinOccurs = 0, MaxOccurs = 1, Default = @"Beginner", WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Trim)]
      public Visibility_TEnum? Visibility { get; set; }

      /// <summary>
      /// Name is initialized to the empty string so it is never null in C#, but the empty string
      /// fails both Required and the name pattern, so a real value must be set before the object is
      /// valid.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("Name", "", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, Required = true, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
      public string Name { get; set; } = @"";

      /// <summary>
      /// MaxOccurs int.MaxValue marks an unbounded repeating element. The list is getter-only and
      /// created up front, so it is never null and callers add to it rather than replace it; an
      /// empty list stands for zero occurrences.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pInvalidator", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
      public System.Collections.Generic.List<string> PInvalidators { get; } = new System.Collections.Generic.List<string>();

      /// <summary>
      /// Same list rules as PInvalidators: never null, each entry a separate pSelected element and
      /// each following the name pattern.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pSelected", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
      public System.Collections.Generic.List<string> PSelecteds { get; } = new System.Collections.Generic.List<string>();
   }

   /// <summary>
   /// Debugger display uses Comment, the required attribute of this type. Unlike StructEntryTypeCt,
   /// several members are mandatory here: AccessMode, Endianess, Comment and PPort.
   /// </summary>
   [LiquidTechnologies.XmlObjects.Attribution.LxSimpleComplexTypeDefinitionAttribute("StructRegType", "http://www.genicam.org/GenApi/Version_1_0")]
   [System.Diagnostics.DebuggerDisplay("{Comment}")]
   public class StructRegTypeCt : IStructRegTypeCt
   {
      /// <summary>
      /// MinOccurs 1 makes this non-nullable, so a new instance holds the zero value of
      /// Access_TEnum, which need not be the RO default named in the attribute; set it explicitly.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("AccessMode", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enumeration, LiquidTechnologies.XmlObjects.Attribution.XsdType.NMTOKEN, MinOccurs = 1, MaxOccurs = 1, Default = @"RO", WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Trim)]
      public Access_TEnum AccessMode { get; set; }

      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Cachable", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enumeration, LiquidTechnologies.XmlObjects.Attribution.XsdType.NMTOKEN, MinOccurs = 0, MaxOccurs = 1, Default = @"WriteThrough", WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Trim)]
      public CachingMode_TEnum? Cachable { get; set; }

      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Description", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
      public string? Description { get; set; }

      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("DisplayName", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, MinOccurs = 0, MaxOccurs = 1)]
      public string? DisplayName { get; set; }

      /// <summary>
      /// Same rule as AccessMode: required, non-nullable, and starting at the enum's zero value
      /// rather than the declared LittleEndian default.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Endianess", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enumeration, LiquidTechnologies.XmlObjects.Attribution.XsdType.NMTOKEN, MinOccurs = 1, MaxOccurs = 1, Default = @"LittleEndian", WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Trim)]
      public Endianess_TEnum Endianess { get; set; }

      /// <summary>
      /// The pattern demands whole pairs of hex digits, so "0A1F" matches while the odd-length
      /// "A1F" does not; the value stays a string and is never converted to a number here.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("EventID", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"([0-9A-Fa-f][0-9A-Fa-f])+")]
      public string? EventID { get; set; }

      [LiquidTechnologies.XmlObjects.Attribution.LxElementCtAttribute("Extension", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 1)]
      public ExtensionTypeCt? Extension { get; set; }

      /// <summary>
      /// The declared default RW is not applied by the property, which starts as null like the
      /// other optional enums.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enumeration, LiquidTechnologies.XmlObjects.Attribution.XsdType.NMTOKEN, MinOccurs = 0, MaxOccurs = 1, Default = @"RW", WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Trim)]
      public Access_TEnum? ImposedAccessMode { get; set; }

      /// <summary>
      /// The schema type is UnsignedInt, yet the property is BigInteger?, so nothing in C# stops a
      /// negative or oversized value from being assigned.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Length", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.UnsignedInt, MinOccurs = 0, MaxOccurs = 1)]
      public BigInteger? Length { get; set; }

      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pAlias", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
      public string? PAlias { get; set; }

      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
      public string? PIsAvailable { get; set; }

      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
      public string? PIsImplemented { get; set; }

      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pIsLocked", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
      public string? PIsLocked { get; set; }

      /// <summary>
      /// PLength holds a name reference following the usual name pattern, while Length holds a
      /// literal number. Both are optional and independent, and the class does not make them
      /// exclusive.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pLength", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
      public string? PLength { get; set; }

      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("PollingTime", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.Integer, MinOccurs = 0, MaxOccurs = 1)]
      public BigInteger? PollingTime { get; set; }

      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Streamable", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enumeration, LiquidTechnologies.XmlObjects.Attribution.XsdType.NMTOKEN, MinOccurs = 0, MaxOccurs = 1, Default = @"No", WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Trim)]
      public YesNo_TEnum? Streamable { get; set; }

      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("ToolTip", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
      public string? ToolTip { get; set; }

      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Visibility", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enumeration, LiquidTechnologies.XmlObjects.Attribution.XsdType.NMTOKEN, MinOccurs = 0, MaxOccurs = 1, Default = @"Beginner", WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Trim)]
      public Visibility_TEnum? Visibility { get; set; }

      /// <summary>
      /// Each Address is kept as text matching either a 0x-prefixed hex literal or an optionally
      /// negative decimal, so "0x1000" and "-4" both match but "1000h" does not. Nothing here
      /// parses or adds the entries.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Address", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = @"(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
      public System.Collections.Generic.List<string> Addresses { get; } = new System.Collections.Generic.List<string>();

      /// <summary>
      /// Required like Name in StructEntryTypeCt: starts as the empty string, never null, and must
      /// be filled in by the caller.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("Comment", "", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, Required = true)]
      public string Comment { get; set; } = @"";

      /// <summary>
      /// Holds any number of IntSwissKnife child elements as SwissKnifeTypeCt objects; the list is
      /// created empty and can only be added to, not replaced.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxElementCtAttribute("IntSwissKnife", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = int.MaxValue)]
      public System.Collections.Generic.List<SwissKnifeTypeCt> IntSwissKnives { get; } = new System.Collections.Generic.List<SwissKnifeTypeCt>();

      /// <summary>
      /// pAddress entries name other nodes instead of giving literal addresses; they sit in a list
      /// separate from Addresses, so their relative order against Address entries is not kept in
      /// these lists.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pAddress", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
      public System.Collections.Generic.List<string> PAddresses { get; } = new System.Collections.Generic.List<string>();

      /// <summary>
      /// LxElementRefAttribute carries no element name or namespace, so the element is identified
      /// through the referenced IntRegTypeCt.PIndexElm type, which this class reuses instead of
      /// declaring its own.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxElementRefAttribute(MinOccurs = 0, MaxOccurs = int.MaxValue)]
      public System.Collections.Generic.List<IntRegTypeCt.PIndexElm> PIndexes { get; } = new System.Collections.Generic.List<IntRegTypeCt.PIndexElm>();

      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pInvalidator", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
      public System.Collections.Generic.List<string> PInvalidators { get; } = new System.Collections.Generic.List<string>();

      /// <summary>
      /// pPort is the only required element with string content here: MinOccurs 1 plus an
      /// empty-string initializer, which fails the name pattern until a real name is assigned.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pPort", "http://www.genicam.org/GenApi/Version_1_0", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, MinOccurs = 1, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
      public string PPort { get; set; } = @"";

      /// <summary>
      /// StructEntries links the two classes: each StructEntryTypeCt in this list is one child
      /// StructEntry element of this register, and an empty list means the register has no entries.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxElementCtAttribute("StructEntry", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = int.MaxValue)]
      public System.Collections.Generic.List<StructEntryTypeCt> StructEntries { get; } = new System.Collections.Generic.List<StructEntryTypeCt>();
   }

   /// <summary>
   /// A simple-content type: the element's text goes into Value and its single attribute into
   /// Input. It has no DebuggerDisplay and implements no interface, unlike the two classes above.
   /// </summary>
   [LiquidTechnologies.XmlObjects.Attribution.LxSimpleComplexTypeDefinitionAttribute("SwissKnifeConversion_t", "http://www.genicam.org/GenApi/Version_1_0")]
   public class SwissKnifeConversion_TCt
   {
      /// <summary>
      /// Input is required and must follow the name pattern, so its empty-string initializer is
      /// only a non-null placeholder until it is set.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("Input", "", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String, Required = true, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
      public string Input { get; set; } = @"";

      /// <summary>
      /// LxValueAttribute binds this property to the element's own text rather than to a child
      /// element, and it declares no pattern, so any string, including the empty one it starts
      /// with, is accepted.
      /// </summary>
      [LiquidTechnologies.XmlObjects.Attribution.LxValueAttribute(LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.String)]
      public string Value { get; set; } = @"";
   }
}
