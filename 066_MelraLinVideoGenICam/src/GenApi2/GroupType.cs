namespace MelraLin.Video.GenICam.GenApi2
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.CodeDom.Compiler;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Xml.Serialization;
    
    
    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://www.genicam.org/GenApi/Version_1_1")]
    [Description("Used for structuring device descripition files. Groups can be nested in any depth." +
        " They have no meaning with respect to the device functionaliy and are stripped off" +
        " the device description file in a pre-processing step.")]
    public class GroupType
    {
        
        [XmlIgnore] private List<NodeType> _node;
        [XmlIgnore] private List<CategoryType> _category;
        [XmlIgnore] private List<IntegerType> _integer;
        [XmlIgnore] private List<IntRegType> _intReg;
        [XmlIgnore] private List<MaskedIntRegType> _maskedIntReg;
        [XmlIgnore] private List<BooleanType> _boolean;
        [XmlIgnore] private List<CommandType> _command;
        [XmlIgnore] private List<EnumerationType> _enumeration;
        [XmlIgnore] private List<FloatType> _float;
        [XmlIgnore] private List<FloatRegType> _floatReg;
        [XmlIgnore] private List<StringType> _string;
        [XmlIgnore] private List<StringRegType> _stringReg;
        [XmlIgnore] private List<RegisterType> _register;
        [XmlIgnore] private List<ConverterType> _converter;
        [XmlIgnore] private List<IntConverterType> _intConverter;
        [XmlIgnore] private List<SwissKnifeType> _swissKnife;
        [XmlIgnore] private List<IntSwissKnifeType> _intSwissKnife;
        [XmlIgnore] private List<PortType> _port;
        [XmlIgnore] private List<TextDescType> _textDesc;
        [XmlIgnore] private List<IntKeyType> _intKey;
        [XmlIgnore] private List<DcamLockType> _advFeatureLock;
        [XmlIgnore] private List<SmartFeatureAdrType> _smartFeature;
        [XmlIgnore] private List<GroupType> _group;
        [XmlIgnore] private List<StructRegType> _structReg;
        
        [XmlElement("Node")]
        public List<NodeType> Node
        {
            get { return _node; }
            private set { _node = value; }
        }

        [XmlIgnore]
        public bool NodeSpecified { get { return Node.Count != 0; } }

        public GroupType()
        {
            _node = new List<NodeType>();
            _category = new List<CategoryType>();
            _integer = new List<IntegerType>();
            _intReg = new List<IntRegType>();
            _maskedIntReg = new List<MaskedIntRegType>();
            _boolean = new List<BooleanType>();
            _command = new List<CommandType>();
            _enumeration = new List<EnumerationType>();
            _float = new List<FloatType>();
            _floatReg = new List<FloatRegType>();
            _string = new List<StringType>();
            _stringReg = new List<StringRegType>();
            _register = new List<RegisterType>();
            _converter = new List<ConverterType>();
            _intConverter = new List<IntConverterType>();
            _swissKnife = new List<SwissKnifeType>();
            _intSwissKnife = new List<IntSwissKnifeType>();
            _port = new List<PortType>();
            _textDesc = new List<TextDescType>();
            _intKey = new List<IntKeyType>();
            _advFeatureLock = new List<DcamLockType>();
            _smartFeature = new List<SmartFeatureAdrType>();
            _group = new List<GroupType>();
            _structReg = new List<StructRegType>();
        }
        
        [XmlElement("Category")]
        public List<CategoryType> Category
        {
            get { return _category; }
            private set { _category = value; }
        }

        [XmlIgnore]
        public bool CategorySpecified { get { return Category.Count != 0; } }
        
        [XmlElement("Integer")]
        public List<IntegerType> Integer
        {
            get { return _integer; }
            private set { _integer = value; }
        }

        [XmlIgnore]
        public bool IntegerSpecified { get { return Integer.Count != 0; } }
        
        [XmlElement("IntReg")]
        public List<IntRegType> IntReg
        {
            get { return _intReg; }
            private set { _intReg = value; }
        }

        [XmlIgnore]
        public bool IntRegSpecified { get { return IntReg.Count != 0; } }
        
        [XmlElement("MaskedIntReg")]
        public List<MaskedIntRegType> MaskedIntReg
        {
            get { return _maskedIntReg; }
            private set { _maskedIntReg = value; }
        }

        [XmlIgnore]
        public bool MaskedIntRegSpecified { get { return MaskedIntReg.Count != 0; } }
        
        [XmlElement("Boolean")]
        public List<BooleanType> Boolean
        {
            get { return _boolean; }
            private set { _boolean = value; }
        }

        [XmlIgnore]
        public bool BooleanSpecified { get { return Boolean.Count != 0; } }
        
        [XmlElement("Command")]
        public List<CommandType> Command
        {
            get { return _command; }
            private set { _command = value; }
        }

        [XmlIgnore]
        public bool CommandSpecified { get { return Command.Count != 0; } }
        
        [XmlElement("Enumeration")]
        public List<EnumerationType> Enumeration
        {
            get { return _enumeration; }
            private set { _enumeration = value; }
        }

        [XmlIgnore]
        public bool EnumerationSpecified { get { return Enumeration.Count != 0; } }
        
        [XmlElement("Float")]
        public List<FloatType> Float
        {
            get { return _float; }
            private set { _float = value; }
        }

        [XmlIgnore]
        public bool FloatSpecified { get { return Float.Count != 0; } }
        
        [XmlElement("FloatReg")]
        public List<FloatRegType> FloatReg
        {
            get { return _floatReg; }
            private set { _floatReg = value; }
        }

        [XmlIgnore]
        public bool FloatRegSpecified { get { return FloatReg.Count != 0; } }
        
        [XmlElement("String")]
        public List<StringType> String
        {
            get { return _string; }
            private set { _string = value; }
        }

        [XmlIgnore]
        public bool StringSpecified { get { return String.Count != 0; } }
        
        [XmlElement("StringReg")]
        public List<StringRegType> StringReg
        {
            get { return _stringReg; }
            private set { _stringReg = value; }
        }

        [XmlIgnore]
        public bool StringRegSpecified { get { return StringReg.Count != 0; } }
        
        [XmlElement("Register")]
        public List<RegisterType> Register
        {
            get { return _register; }
            private set { _register = value; }
        }

        [XmlIgnore]
        public bool RegisterSpecified { get { return Register.Count != 0; } }
        
        [XmlElement("Converter")]
        public List<ConverterType> Converter
        {
            get { return _converter; }
            private set { _converter = value; }
        }

        [XmlIgnore]
        public bool ConverterSpecified { get { return Converter.Count != 0; } }
        
        [XmlElement("IntConverter")]
        public List<IntConverterType> IntConverter
        {
            get { return _intConverter; }
            private set { _intConverter = value; }
        }

        [XmlIgnore]
        public bool IntConverterSpecified { get { return IntConverter.Count != 0; } }
        
        [XmlElement("SwissKnife")]
        public List<SwissKnifeType> SwissKnife
        {
            get { return _swissKnife; }
            private set { _swissKnife = value; }
        }

        [XmlIgnore]
        public bool SwissKnifeSpecified { get { return SwissKnife.Count != 0; } }
        
        [XmlElement("IntSwissKnife")]
        public List<IntSwissKnifeType> IntSwissKnife
        {
            get { return _intSwissKnife; }
            private set { _intSwissKnife = value; }
        }

        [XmlIgnore]
        public bool IntSwissKnifeSpecified { get { return IntSwissKnife.Count != 0; } }
        
        [XmlElement("Port")]
        public List<PortType> Port
        {
            get { return _port; }
            private set { _port = value; }
        }

        [XmlIgnore]
        public bool PortSpecified { get { return Port.Count != 0; } }
        
        [XmlElement("TextDesc")]
        public List<TextDescType> TextDesc
        {
            get { return _textDesc; }
            private set { _textDesc = value; }
        }

        [XmlIgnore]
        public bool TextDescSpecified { get { return TextDesc.Count != 0; } }
        
        [XmlElement("IntKey")]
        public List<IntKeyType> IntKey
        {
            get { return _intKey; }
            private set { _intKey = value; }
        }

        [XmlIgnore]
        public bool IntKeySpecified { get { return IntKey.Count != 0; } }
        
        [XmlElement("AdvFeatureLock")]
        public List<DcamLockType> AdvFeatureLock
        {
            get { return _advFeatureLock; }
            private set { _advFeatureLock = value; }
        }

        [XmlIgnore]
        public bool AdvFeatureLockSpecified { get { return AdvFeatureLock.Count != 0; } }
        
        [XmlElement("SmartFeature")]
        public List<SmartFeatureAdrType> SmartFeature
        {
            get { return _smartFeature; }
            private set { _smartFeature = value; }
        }

        [XmlIgnore]
        public bool SmartFeatureSpecified { get { return SmartFeature.Count != 0; } }
        
        [XmlElement("Group")]
        public List<GroupType> Group
        {
            get { return _group; }
            private set { _group = value; }
        }

        [XmlIgnore]
        public bool GroupSpecified { get { return Group.Count != 0; } }
        
        [XmlElement("StructReg")]
        public List<StructRegType> StructReg
        {
            get { return _structReg; }
            private set { _structReg = value; }
        }

        [XmlIgnore]
        public bool StructRegSpecified { get { return StructReg.Count != 0; } }

        [RequiredAttribute()]
        [XmlAttribute("Comment")]
        public string Comment { get; set; }
    }
}
