/*
 * Declares two classes that Liquid XML Objects attributes map onto the GenApi Version_1_0 XML
 * schema, so a group element and an integer-converter element can be read into and written from
 * plain objects. GroupTypeCt holds one list per kind of child element a group may contain,
 * including further GroupTypeCt instances, so groups nest to any depth. IntConverterTypeCt carries
 * the scalar elements and attributes of an integer converter, plus a list of pVariable children
 * modelled by its nested PVariableElm class. Neither class holds logic: every property only reads
 * or writes its own backing field, and the attributes alone describe XML names, namespaces,
 * occurrence counts, patterns and defaults.
 */
using System;
using System.Collections.Generic;
using LiquidTechnologies.XmlObjects.Attribution;
using System.Diagnostics;
namespace MelraLin.Video.GenICam.GenApi1 {
    /// <summary>
    /// Binds the class to the GroupType complex type in the GenApi namespace; the DebuggerDisplay
    /// attribute makes the debugger show each instance by its Comment text, which is empty until a
    /// caller sets it.
    /// </summary>
    [LxSimpleComplexTypeDefinitionAttribute("GroupType", "http://www.genicam.org/GenApi/Version_1_0")]
    [DebuggerDisplayAttribute("{Comment}")]
    public class GroupTypeCt {
        
        /// <summary>
        /// Each list field is created when the object is constructed, and its property has no
        /// setter, so callers fill a group by adding to the returned list; no code here replaces
        /// the reference, so reading a list property on a fresh object gives an empty list, not
        /// null.
        /// </summary>
        private List<DcamLockTypeCt> _AdvFeatureLocks = new List<DcamLockTypeCt>();
        
        private List<BooleanTypeCt> _Booleans = new List<BooleanTypeCt>();
        
        private List<CategoryTypeCt> _Categories = new List<CategoryTypeCt>();
        
        private List<CommandTypeCt> _Commands = new List<CommandTypeCt>();
        
        /// <summary>
        /// Starts as the empty string rather than null, so Comment reads as non-null until a caller
        /// assigns null to it.
        /// </summary>
        private string _Comment = "";
        
        private List<ConfRomTypeCt> _ConfRoms = new List<ConfRomTypeCt>();
        
        private List<ConverterTypeCt> _Converters = new List<ConverterTypeCt>();
        
        private List<EnumEntryTypeCt> _EnumEntries = new List<EnumEntryTypeCt>();
        
        private List<EnumerationTypeCt> _Enumerations = new List<EnumerationTypeCt>();
        
        private List<FloatRegTypeCt> _FloatRegs = new List<FloatRegTypeCt>();
        
        private List<FloatTypeCt> _Floats = new List<FloatTypeCt>();
        
        /// <summary>
        /// A self-typed list: a group can contain child groups, so the object graph is a tree of
        /// any depth, and code that walks it recursively goes one call deeper per nesting level.
        /// </summary>
        private List<GroupTypeCt> _Groups = new List<GroupTypeCt>();
        
        private List<IntConverterTypeCt> _IntConverters = new List<IntConverterTypeCt>();
        
        private List<IntegerTypeCt> _Integers = new List<IntegerTypeCt>();
        
        private List<IntKeyTypeCt> _IntKeys = new List<IntKeyTypeCt>();
        
        private List<IntRegTypeCt> _IntRegs = new List<IntRegTypeCt>();
        
        /// <summary>
        /// Holds the same element type as _SwissKnives but is a separate list; which list an item
        /// lands in depends only on the XML element name bound to each property, IntSwissKnife or
        /// SwissKnife.
        /// </summary>
        private List<SwissKnifeTypeCt> _IntSwissKnives = new List<SwissKnifeTypeCt>();
        
        private List<MaskedIntRegTypeCt> _MaskedIntRegs = new List<MaskedIntRegTypeCt>();
        
        private List<NodeTypeCt> _Nodes = new List<NodeTypeCt>();
        
        private List<PortTypeCt> _Ports = new List<PortTypeCt>();
        
        private List<RegisterTypeCt> _Registers = new List<RegisterTypeCt>();
        
        private List<SmartFeatureAdrTypeCt> _SmartFeatures = new List<SmartFeatureAdrTypeCt>();
        
        private List<StringRegTypeCt> _StringRegs = new List<StringRegTypeCt>();
        
        private List<StructRegTypeCt> _StructRegs = new List<StructRegTypeCt>();
        
        private List<SwissKnifeTypeCt> _SwissKnives = new List<SwissKnifeTypeCt>();
        
        private List<TextDescTypeCt> _TextDescs = new List<TextDescTypeCt>();
        
        /// <summary>
        /// MaxOccurs 2147483647 is int.MaxValue, so together with MinOccurs 0 the AdvFeatureLock
        /// element may appear any number of times, including none, with one list item per
        /// occurrence; every list property of this class uses the same pair.
        /// </summary>
        [LxElementCtAttribute("AdvFeatureLock", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<DcamLockTypeCt> AdvFeatureLocks {
            get {
                return this._AdvFeatureLocks;
            }
        }
        
        [LxElementCtAttribute("Boolean", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<BooleanTypeCt> Booleans {
            get {
                return this._Booleans;
            }
        }
        
        [LxElementCtAttribute("Category", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<CategoryTypeCt> Categories {
            get {
                return this._Categories;
            }
        }
        
        [LxElementCtAttribute("Command", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<CommandTypeCt> Commands {
            get {
                return this._Commands;
            }
        }
        
        /// <summary>
        /// Declared as a required attribute with an empty namespace string, so Comment maps to an
        /// unqualified attribute on the group element rather than to a child element in the GenApi
        /// namespace.
        /// </summary>
        [LxAttributeAttribute("Comment", "", LxValueType.Value, XsdType.XsdString, Required=true)]
        public string Comment {
            get {
                return this._Comment;
            }
            set {
                this._Comment = value;
            }
        }
        
        [LxElementCtAttribute("ConfRom", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<ConfRomTypeCt> ConfRoms {
            get {
                return this._ConfRoms;
            }
        }
        
        [LxElementCtAttribute("Converter", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<ConverterTypeCt> Converters {
            get {
                return this._Converters;
            }
        }
        
        [LxElementCtAttribute("EnumEntry", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<EnumEntryTypeCt> EnumEntries {
            get {
                return this._EnumEntries;
            }
        }
        
        /// <summary>
        /// The property name has a trailing underscore while the bound XML element is Enumeration;
        /// the mapping uses the name given in the attribute, so renaming the property does not
        /// change the XML.
        /// </summary>
        [LxElementCtAttribute("Enumeration", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<EnumerationTypeCt> Enumerations_ {
            get {
                return this._Enumerations;
            }
        }
        
        [LxElementCtAttribute("FloatReg", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<FloatRegTypeCt> FloatRegs {
            get {
                return this._FloatRegs;
            }
        }
        
        [LxElementCtAttribute("Float", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<FloatTypeCt> Floats {
            get {
                return this._Floats;
            }
        }
        
        /// <summary>
        /// Child groups use the same class, which is what allows the nesting described on the
        /// _Groups field.
        /// </summary>
        [LxElementCtAttribute("Group", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<GroupTypeCt> Groups {
            get {
                return this._Groups;
            }
        }
        
        [LxElementCtAttribute("IntConverter", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<IntConverterTypeCt> IntConverters {
            get {
                return this._IntConverters;
            }
        }
        
        [LxElementCtAttribute("Integer", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<IntegerTypeCt> Integers {
            get {
                return this._Integers;
            }
        }
        
        [LxElementCtAttribute("IntKey", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<IntKeyTypeCt> IntKeys {
            get {
                return this._IntKeys;
            }
        }
        
        [LxElementCtAttribute("IntReg", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<IntRegTypeCt> IntRegs {
            get {
                return this._IntRegs;
            }
        }
        
        /// <summary>
        /// The IntSwissKnife element is read into SwissKnifeTypeCt items just as SwissKnife
        /// elements are, so callers must check both lists to see every item of that type.
        /// </summary>
        [LxElementCtAttribute("IntSwissKnife", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<SwissKnifeTypeCt> IntSwissKnives {
            get {
                return this._IntSwissKnives;
            }
        }
        
        [LxElementCtAttribute("MaskedIntReg", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<MaskedIntRegTypeCt> MaskedIntRegs {
            get {
                return this._MaskedIntRegs;
            }
        }
        
        [LxElementCtAttribute("Node", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<NodeTypeCt> Nodes {
            get {
                return this._Nodes;
            }
        }
        
        [LxElementCtAttribute("Port", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<PortTypeCt> Ports {
            get {
                return this._Ports;
            }
        }
        
        [LxElementCtAttribute("Register", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<RegisterTypeCt> Registers {
            get {
                return this._Registers;
            }
        }
        
        [LxElementCtAttribute("SmartFeature", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<SmartFeatureAdrTypeCt> SmartFeatures {
            get {
                return this._SmartFeatures;
            }
        }
        
        [LxElementCtAttribute("StringReg", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<StringRegTypeCt> StringRegs {
            get {
                return this._StringRegs;
            }
        }
        
        [LxElementCtAttribute("StructReg", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<StructRegTypeCt> StructRegs {
            get {
                return this._StructRegs;
            }
        }
        
        [LxElementCtAttribute("SwissKnife", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<SwissKnifeTypeCt> SwissKnives {
            get {
                return this._SwissKnives;
            }
        }
        
        [LxElementCtAttribute("TextDesc", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<TextDescTypeCt> TextDescs {
            get {
                return this._TextDescs;
            }
        }
    }
}
namespace MelraLin.Video.GenICam.GenApi1 {
    
    
    /// <summary>
    /// Binds the class to the IntConverterType complex type; the debugger shows each instance by
    /// Name. The three interfaces it implements come from the GenApi namespace one level up, and
    /// this class satisfies them only through the properties below.
    /// </summary>
    [LxSimpleComplexTypeDefinitionAttribute("IntConverterType", "http://www.genicam.org/GenApi/Version_1_0")]
    [DebuggerDisplayAttribute("{Name}")]
    public class IntConverterTypeCt : MelraLin.Video.GenICam.GenApi.IIntConverterTypeCt, MelraLin.Video.GenICam.GenApi.ITypeCtEx, MelraLin.Video.GenICam.GenApi.ITypeCt {
        
        /// <summary>
        /// Optional string fields have no initializer and so stay null until set, and null marks an
        /// absent element; FormulaFrom, FormulaTo and Name instead start as empty strings.
        /// </summary>
        private string _Description;
        
        private string _DisplayName;
        
        private string _EventID;
        
        private ExtensionTypeCt _Extension;
        
        /// <summary>
        /// Nullable enum fields tell an absent element (null) apart from one that holds a value;
        /// the Default named in a property's attribute is not applied by this class, so a fresh
        /// object reports null for ImposedAccessMode, not RW.
        /// </summary>
        private Access_TEnum? _ImposedAccessMode;
        
        private MergePriority_T1Enum? _MergePriority;
        
        private NameSpace_TEnum? _NameSpace;
        
        private string _PAlias;
        
        private string _PIsAvailable;
        
        private string _PIsImplemented;
        
        private string _PIsLocked;
        
        private string _PValue;
        
        private string _FormulaFrom = "";
        
        private string _FormulaTo = "";
        
        private Representation_TEnum? _Representation;
        
        /// <summary>
        /// Slope is the one enum field that is not nullable, matching its MinOccurs 1: a new object
        /// holds the enum's zero value until a caller assigns one.
        /// </summary>
        private Slope_TEnum _Slope;
        
        private YesNo_TEnum? _Streamable;
        
        /// <summary>
        /// Created at construction and exposed without a setter, so pVariable children are added
        /// through the PVariables list.
        /// </summary>
        private List<PVariableElm> _PVariables = new List<PVariableElm>();
        
        private string _Name = "";
        
        private string _ToolTip;
        
        private string _Unit;
        
        private Visibility_TEnum? _Visibility;
        
        /// <summary>
        /// MinLength 1 declares that an emitted Description must hold at least one character; the
        /// setter itself accepts any string, empty or null.
        /// </summary>
        [LxElementValueAttribute("Description", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, MinLength="1")]
        public string Description {
            get {
                return this._Description;
            }
            set {
                this._Description = value;
            }
        }
        
        [LxElementValueAttribute("DisplayName", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1)]
        public string DisplayName {
            get {
                return this._DisplayName;
            }
            set {
                this._DisplayName = value;
            }
        }
        
        /// <summary>
        /// The pattern demands one or more pairs of hex digits, so the text has even length: for
        /// example 0A1B matches, while ABC (three digits) and 0G do not.
        /// </summary>
        [LxElementValueAttribute("EventID", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string EventID {
            get {
                return this._EventID;
            }
            set {
                this._EventID = value;
            }
        }
        
        [LxElementCtAttribute("Extension", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=1)]
        public ExtensionTypeCt Extension {
            get {
                return this._Extension;
            }
            set {
                this._Extension = value;
            }
        }
        
        /// <summary>
        /// Declared as an optional element with default RW and whitespace collapse, so leading and
        /// trailing spaces in the element text are dropped and inner runs of spaces become one
        /// before the text is matched to an enum value.
        /// </summary>
        [LxElementValueAttribute("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.XsdQName, MinOccurs=0, MaxOccurs=1, Default="RW", WhiteSpace=WhiteSpaceType.Collapse)]
        public Access_TEnum? ImposedAccessMode {
            get {
                return this._ImposedAccessMode;
            }
            set {
                this._ImposedAccessMode = value;
            }
        }
        
        /// <summary>
        /// An unqualified XML attribute with no Default and no Required flag; null means the
        /// attribute is left out.
        /// </summary>
        [LxAttributeAttribute("MergePriority", "", LxValueType.Enum, XsdType.XsdQName)]
        public MergePriority_T1Enum? MergePriority {
            get {
                return this._MergePriority;
            }
            set {
                this._MergePriority = value;
            }
        }
        
        /// <summary>
        /// The trailing underscore is part of the property name only; the XML attribute is
        /// NameSpace, with Custom as the schema default when it is missing.
        /// </summary>
        [LxAttributeAttribute("NameSpace", "", LxValueType.Enum, XsdType.XsdQName, Default="Custom", WhiteSpace=WhiteSpaceType.Collapse)]
        public NameSpace_TEnum? NameSpace_ {
            get {
                return this._NameSpace;
            }
            set {
                this._NameSpace = value;
            }
        }
        
        /// <summary>
        /// The pattern requires a letter followed by letters, digits or underscores: Gain_1
        /// matches, while 1Gain and Gain-1 do not. The same form applies to Name and to the other
        /// p-prefixed elements below.
        /// </summary>
        [LxElementValueAttribute("pAlias", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
        public string PAlias {
            get {
                return this._PAlias;
            }
            set {
                this._PAlias = value;
            }
        }
        
        /// <summary>
        /// Optional like the other p-prefixed strings; null means the pIsAvailable element is
        /// absent, not an empty name.
        /// </summary>
        [LxElementValueAttribute("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
        public string PIsAvailable {
            get {
                return this._PIsAvailable;
            }
            set {
                this._PIsAvailable = value;
            }
        }
        
        /// <summary>
        /// Same single-occurrence, name-pattern rule as pIsAvailable, bound to the pIsImplemented
        /// element.
        /// </summary>
        [LxElementValueAttribute("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
        public string PIsImplemented {
            get {
                return this._PIsImplemented;
            }
            set {
                this._PIsImplemented = value;
            }
        }
        
        /// <summary>
        /// Same single-occurrence, name-pattern rule, bound to the pIsLocked element.
        /// </summary>
        [LxElementValueAttribute("pIsLocked", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
        public string PIsLocked {
            get {
                return this._PIsLocked;
            }
            set {
                this._PIsLocked = value;
            }
        }
        
        /// <summary>
        /// Bound to the pValue element; it holds a name in the pattern's form, not a number, even
        /// though this is a converter node.
        /// </summary>
        [LxElementValueAttribute("pValue", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
        public string PValue {
            get {
                return this._PValue;
            }
            set {
                this._PValue = value;
            }
        }
        
        /// <summary>
        /// Optional with no schema Default, so null is the only way to express that no
        /// Representation element was given.
        /// </summary>
        [LxElementValueAttribute("Representation", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.XsdQName, MinOccurs=0, MaxOccurs=1, WhiteSpace=WhiteSpaceType.Collapse)]
        public Representation_TEnum? Representation {
            get {
                return this._Representation;
            }
            set {
                this._Representation = value;
            }
        }
        
        /// <summary>
        /// MinOccurs 1 marks Slope as the one required enum element of this type, which is why its
        /// property is not nullable.
        /// </summary>
        [LxElementValueAttribute("Slope", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.XsdQName, MinOccurs=1, MaxOccurs=1, WhiteSpace=WhiteSpaceType.Collapse)]
        public Slope_TEnum Slope {
            get {
                return this._Slope;
            }
            set {
                this._Slope = value;
            }
        }
        
        /// <summary>
        /// Optional element whose schema default is No; the property still reads null when the
        /// element is missing.
        /// </summary>
        [LxElementValueAttribute("Streamable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.XsdQName, MinOccurs=0, MaxOccurs=1, Default="No", WhiteSpace=WhiteSpaceType.Collapse)]
        public YesNo_TEnum? Streamable {
            get {
                return this._Streamable;
            }
            set {
                this._Streamable = value;
            }
        }
        
        [LxElementValueAttribute("ToolTip", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, MinLength="1")]
        public string ToolTip {
            get {
                return this._ToolTip;
            }
            set {
                this._ToolTip = value;
            }
        }
        
        [LxElementValueAttribute("Unit", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, MinLength="1")]
        public string Unit {
            get {
                return this._Unit;
            }
            set {
                this._Unit = value;
            }
        }
        
        /// <summary>
        /// Optional element whose schema default is Beginner; as with the other nullable enums,
        /// this class does not put the default into the property.
        /// </summary>
        [LxElementValueAttribute("Visibility", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.XsdQName, MinOccurs=0, MaxOccurs=1, Default="Beginner", WhiteSpace=WhiteSpaceType.Collapse)]
        public Visibility_TEnum? Visibility {
            get {
                return this._Visibility;
            }
            set {
                this._Visibility = value;
            }
        }
        
        /// <summary>
        /// Required element (MinOccurs 1) backed by a field initialised to the empty string, so an
        /// object that is never assigned a formula still has a non-null value here.
        /// </summary>
        [LxElementValueAttribute("FormulaFrom", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=1, MaxOccurs=1)]
        public string FormulaFrom {
            get {
                return this._FormulaFrom;
            }
            set {
                this._FormulaFrom = value;
            }
        }
        
        /// <summary>
        /// Required like FormulaFrom and likewise starts empty; the text is kept as a plain string
        /// and nothing here parses or checks it.
        /// </summary>
        [LxElementValueAttribute("FormulaTo", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=1, MaxOccurs=1)]
        public string FormulaTo {
            get {
                return this._FormulaTo;
            }
            set {
                this._FormulaTo = value;
            }
        }
        
        /// <summary>
        /// A required unqualified attribute with the same name pattern as pValue; the field starts
        /// as the empty string and keeps whatever the caller assigns.
        /// </summary>
        [LxAttributeAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required=true, Pattern="[A-Za-z][0-9A-Za-z_]*")]
        public string Name {
            get {
                return this._Name;
            }
            set {
                this._Name = value;
            }
        }
        
        /// <summary>
        /// LxElementRef names no element itself; the element name and namespace come from the
        /// global pVariable definition on PVariableElm, and any number of pVariable elements,
        /// including none, are allowed.
        /// </summary>
        [LxElementRefAttribute(MinOccurs=0, MaxOccurs=2147483647)]
        public List<PVariableElm> PVariables {
            get {
                return this._PVariables;
            }
        }
        
        /// <summary>
        /// Defined as a global element in the GenApi namespace, which is what lets the PVariables
        /// property refer to it by type instead of naming the element.
        /// </summary>
        [LxSimpleElementDefinitionAttribute("pVariable", "http://www.genicam.org/GenApi/Version_1_0", ElementScopeType.Global)]
        public class PVariableElm {
            
            private string _Name = "";
            
            private string _Value = "";
            
            /// <summary>
            /// Required unqualified attribute that starts as the empty string, so a new item has a
            /// non-null Name.
            /// </summary>
            [LxAttributeAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required=true)]
            public string Name {
                get {
                    return this._Name;
                }
                set {
                    this._Name = value;
                }
            }
            
            /// <summary>
            /// Bound with LxValueAttribute rather than an element or attribute binding, so Value
            /// holds the text content of the pVariable element itself; it starts as the empty
            /// string.
            /// </summary>
            [LxValueAttribute(LxValueType.Value, XsdType.XsdString)]
            public string Value {
                get {
                    return this._Value;
                }
                set {
                    this._Value = value;
                }
            }
        }
    }
}
