namespace MelraLin.Video.GenICam.GenApi2 {
using System.Xml.Serialization;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using System.Xml.Schema;
		
		/// <summary>
		/// Register exposed as byte array.
		/// </summary>
		[DescriptionAttribute("Register exposed as byte array.")]
		[GeneratedCode("XmlSchemaClassGenerator", "2.1.1057.0")]
		[XmlTypeAttribute("RegisterType", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
		[DebuggerStepThroughAttribute()]
		[DesignerCategoryAttribute("code")]
		[DebuggerDisplayAttribute("{Name}")]
		[Serializable()]
		public class RegisterType :  MelraLin.Video.GenICam.GenApi.IRegisterType, MelraLin.Video.GenICam.GenApi.IRegisterElementTemplate, MelraLin.Video.GenICam.GenApi.INodeElementTemplate, MelraLin.Video.GenICam.GenApi.INodeInvalidators, MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate, MelraLin.Video.GenICam.GenApi.ITypeEx, IRegisterElementTemplate2, INodeAttributeTemplate2 {
			
			[XmlIgnoreAttribute()]
			private MelraLin.Video.GenICam.GenApi.AccessT _accessMode;			
			[XmlIgnoreAttribute()]
			private System.Collections.Generic.List<string> _address;			
			[XmlIgnoreAttribute()]
			private MelraLin.Video.GenICam.GenApi.CachingModeT _cachable;			
			[XmlIgnoreAttribute()]
			private System.Collections.Generic.List<IntSwissKnifeType> _intSwissKnife;			
			[XmlIgnoreAttribute()]
			private MelraLin.Video.GenICam.GenApi.NameSpaceT _nameSpace;			
			[XmlIgnoreAttribute()]
			private System.Collections.Generic.List<string> _pAddress;			
			[XmlIgnoreAttribute()]
			private System.Collections.Generic.List<string> _pError;			
			[XmlIgnoreAttribute()]
			private System.Collections.Generic.List<PIndexType> _pIndex;			
			[XmlIgnoreAttribute()]
			private System.Collections.Generic.List<string> _pInvalidator;			
			[XmlIgnoreAttribute()]
			private MelraLin.Video.GenICam.GenApi.VisibilityT _visibility;			
			[XmlIgnoreAttribute()]
			private MelraLin.Video.GenICam.GenApi.AccessT _imposedAccessMode = MelraLin.Video.GenICam.GenApi.AccessT.Rw;			
			[XmlIgnoreAttribute()]
			private MelraLin.Video.GenICam.GenApi.YesNoT _isDeprecated = MelraLin.Video.GenICam.GenApi.YesNoT.No;			
			[XmlIgnoreAttribute()]
			private MelraLin.Video.GenICam.GenApi.YesNoT _streamable = MelraLin.Video.GenICam.GenApi.YesNoT.No;
			
			public RegisterType() {
				this._pError = new System.Collections.Generic.List<string>();
				this._address = new System.Collections.Generic.List<string>();
				this._intSwissKnife = new System.Collections.Generic.List<IntSwissKnifeType>();
				this._pAddress = new System.Collections.Generic.List<string>();
				this._pIndex = new System.Collections.Generic.List<PIndexType>();
				this._pInvalidator = new System.Collections.Generic.List<string>();
			}
			
			[XmlElementAttribute("Length")]
			[RegularExpression("(0[xX][0-9A-Fa-f]+)|[1-9][0-9]*")]
			public string Length {
				get; set;
			}
			
			[XmlElementAttribute("pLength")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			public string PLength {
				get; set;
			}
			
			[XmlElementAttribute("AccessMode")]
			[Required()]
			public MelraLin.Video.GenICam.GenApi.AccessT AccessMode {
				get {
					return this._accessMode;
				}
				set {
					this._accessMode = value;
				}
			}
			
			[XmlElementAttribute("pCastAlias")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			public string PCastAlias {
				get; set;
			}
			
			[XmlElementAttribute("Streamable")]
			[DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.YesNoT.No)]
			public MelraLin.Video.GenICam.GenApi.YesNoT Streamable {
				get {
					return this._streamable;
				}
				set {
					this._streamable = value;
				}
			}
			
			[XmlElementAttribute("Address")]
			[RegularExpression("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
			public System.Collections.Generic.List<string> Address {
				get {
					return this._address;
				}
				private set {
					this._address = value;
				}
			}
			
			[XmlIgnoreAttribute()]
			public bool AddressSpecified {
				get {
					return (this.Address.Count != 0);
				}
			}
			
			[XmlElementAttribute("pPort")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			[Required()]
			public string PPort {
				get; set;
			}
			
			[XmlElementAttribute("Cachable")]
			[DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.CachingModeT.WriteThrough)]
			public MelraLin.Video.GenICam.GenApi.CachingModeT Cachable {
				get {
					return this._cachable;
				}
				set {
					this._cachable = value;
				}
			}
			
			[XmlElementAttribute("Extension")]
			public MelraLin.Video.GenICam.GenApi.ExtensionType Extension {
				get; set;
			}
			
			[XmlElementAttribute("ToolTip")]
			[MinLength(1)]
			public string ToolTip {
				get; set;
			}
			
			[XmlElementAttribute("Description")]
			[MinLength(1)]
			public string Description {
				get; set;
			}
			
			[XmlElementAttribute("DisplayName")]
			[MinLength(1)]
			public string DisplayName {
				get; set;
			}
			
			[XmlElementAttribute("Visibility")]
			[DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.VisibilityT.Beginner)]
			public MelraLin.Video.GenICam.GenApi.VisibilityT Visibility {
				get {
					return this._visibility;
				}
				set {
					this._visibility = value;
				}
			}
			
			[XmlElementAttribute("DocuURL")]
			[RegularExpression("http://.+")]
			public string DocuUrl {
				get; set;
			}
			
			[XmlElementAttribute("IsDeprecated")]
			[DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.YesNoT.No)]
			public MelraLin.Video.GenICam.GenApi.YesNoT IsDeprecated {
				get {
					return this._isDeprecated;
				}
				set {
					this._isDeprecated = value;
				}
			}
			
			[XmlElementAttribute("EventID")]
			[RegularExpression("([0-9A-Fa-f][0-9A-Fa-f])+")]
			public string EventId {
				get; set;
			}
			
			[XmlAttributeAttribute("ExposeStatic")]
			public MelraLin.Video.GenICam.GenApi.YesNoT ExposeStatic {
				get; set;
			}
			
			[XmlIgnoreAttribute()]
			public bool ExposeStaticSpecified {
				get; set;
			}
			
			[XmlElementAttribute("pIsAvailable")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			public string PIsAvailable {
				get; set;
			}
			
			[XmlElementAttribute("pIsLocked")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			public string PIsLocked {
				get; set;
			}
			
			[XmlElementAttribute("pBlockPolling")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			public string PBlockPolling {
				get; set;
			}
			
			[XmlElementAttribute("ImposedAccessMode")]
			[DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.AccessT.Rw)]
			public MelraLin.Video.GenICam.GenApi.AccessT ImposedAccessMode {
				get {
					return this._imposedAccessMode;
				}
				set {
					this._imposedAccessMode = value;
				}
			}
			
			[XmlElementAttribute("IntSwissKnife")]
			public System.Collections.Generic.List<IntSwissKnifeType> IntSwissKnife {
				get {
					return this._intSwissKnife;
				}
				private set {
					this._intSwissKnife = value;
				}
			}
			
			[XmlIgnoreAttribute()]
			public bool IntSwissKnifeSpecified {
				get {
					return (this.IntSwissKnife.Count != 0);
				}
			}
			
			[XmlElementAttribute("pAddress")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			public System.Collections.Generic.List<string> PAddress {
				get {
					return this._pAddress;
				}
				private set {
					this._pAddress = value;
				}
			}
			
			[XmlElementAttribute("pIndex")]
			public System.Collections.Generic.List<PIndexType> PIndex {
				get {
					return this._pIndex;
				}
				private set {
					this._pIndex = value;
				}
			}
			
			[XmlAttributeAttribute("MergePriority")]
			public MelraLin.Video.GenICam.GenApi.MergePriorityT MergePriority {
				get; set;
			}
			
			[XmlIgnoreAttribute()]
			public bool MergePrioritySpecified {
				get; set;
			}
			
			[XmlAttributeAttribute("Name")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			[Required()]
			public string Name {
				get; set;
			}
			
			[XmlAttributeAttribute("NameSpace")]
			[DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.NameSpaceT.Custom)]
			public MelraLin.Video.GenICam.GenApi.NameSpaceT NameSpace {
				get {
					return this._nameSpace;
				}
				set {
					this._nameSpace = value;
				}
			}
			
			[XmlIgnoreAttribute()]
			public bool PAddressSpecified {
				get {
					return (this.PAddress.Count != 0);
				}
			}
			
			[XmlElementAttribute("pError")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			public System.Collections.Generic.List<string> PError {
				get {
					return this._pError;
				}
				private set {
					this._pError = value;
				}
			}
			
			[XmlElementAttribute("pAlias")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			public string PAlias {
				get; set;
			}
			
			[XmlIgnoreAttribute()]
			public bool PErrorSpecified {
				get {
					return (this.PError.Count != 0);
				}
			}
			
			[XmlIgnoreAttribute()]
			public bool PIndexSpecified {
				get {
					return (this.PIndex.Count != 0);
				}
			}
			
			[XmlElementAttribute("PollingTime")]
			[RegularExpression("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
			public string PollingTime {
				get; set;
			}
			
			[XmlElementAttribute("pInvalidator")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			public System.Collections.Generic.List<string> PInvalidator {
				get {
					return this._pInvalidator;
				}
				private set {
					this._pInvalidator = value;
				}
			}
			
			[XmlIgnoreAttribute()]
			public bool PInvalidatorSpecified {
				get {
					return (this.PInvalidator.Count != 0);
				}
			}
			
			[XmlElementAttribute("pIsImplemented")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			public string PIsImplemented {
				get; set;
			}
		}
		
		/// <summary>
		/// Gets the address of a smart feature
		/// </summary>
		[DescriptionAttribute("Gets the address of a smart feature")]
		[GeneratedCode("XmlSchemaClassGenerator", "2.1.1057.0")]
		[XmlTypeAttribute("SmartFeatureAdrType", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
		[DebuggerStepThroughAttribute()]
		[DesignerCategoryAttribute("code")]
		[DebuggerDisplayAttribute("{Name}")]
		[Serializable()]
		public class SmartFeatureAdrType : INodeAttributeTemplate2, MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate {
			
			[XmlIgnoreAttribute()]
			private System.Collections.Generic.List<string> _address;			
			[XmlIgnoreAttribute()]
			private System.Collections.Generic.List<IntSwissKnifeType> _intSwissKnife;			
			[XmlIgnoreAttribute()]
			private MelraLin.Video.GenICam.GenApi.NameSpaceT _nameSpace;			
			[XmlIgnoreAttribute()]
			private System.Collections.Generic.List<string> _pAddress;
			
			public SmartFeatureAdrType() {
				this._address = new System.Collections.Generic.List<string>();
				this._intSwissKnife = new System.Collections.Generic.List<IntSwissKnifeType>();
				this._pAddress = new System.Collections.Generic.List<string>();
			}
			
			[XmlElementAttribute("FeatureID")]
			[Required()]
			public string FeatureId {
				get; set;
			}
			
			[XmlElementAttribute("Address")]
			[RegularExpression("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
			public System.Collections.Generic.List<string> Address {
				get {
					return this._address;
				}
				private set {
					this._address = value;
				}
			}
			
			[XmlIgnoreAttribute()]
			public bool AddressSpecified {
				get {
					return (this.Address.Count != 0);
				}
			}
			
			[XmlAttributeAttribute("ExposeStatic")]
			public MelraLin.Video.GenICam.GenApi.YesNoT ExposeStatic {
				get; set;
			}
			
			[XmlIgnoreAttribute()]
			public bool ExposeStaticSpecified {
				get; set;
			}
			
			[XmlElementAttribute("IntSwissKnife")]
			public System.Collections.Generic.List<IntSwissKnifeType> IntSwissKnife {
				get {
					return this._intSwissKnife;
				}
				private set {
					this._intSwissKnife = value;
				}
			}
			
			[XmlIgnoreAttribute()]
			public bool IntSwissKnifeSpecified {
				get {
					return (this.IntSwissKnife.Count != 0);
				}
			}
			
			[XmlAttributeAttribute("MergePriority")]
			public MelraLin.Video.GenICam.GenApi.MergePriorityT MergePriority {
				get; set;
			}
			
			[XmlIgnoreAttribute()]
			public bool MergePrioritySpecified {
				get; set;
			}
			
			[XmlAttributeAttribute("Name")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			[Required()]
			public string Name {
				get; set;
			}
			
			[XmlAttributeAttribute("NameSpace")]
			[DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.NameSpaceT.Custom)]
			public MelraLin.Video.GenICam.GenApi.NameSpaceT NameSpace {
				get {
					return this._nameSpace;
				}
				set {
					this._nameSpace = value;
				}
			}
			
			[XmlElementAttribute("pAddress")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			public System.Collections.Generic.List<string> PAddress {
				get {
					return this._pAddress;
				}
				private set {
					this._pAddress = value;
				}
			}
			
			[XmlIgnoreAttribute()]
			public bool PAddressSpecified {
				get {
					return (this.PAddress.Count != 0);
				}
			}
			
			[XmlElementAttribute("pPort")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			[Required()]
			public string PPort {
				get; set;
			}
			
			[XmlElementAttribute("pIsImplemented")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			public string PIsImplemented {
				get; set;
			}
			
			[XmlElementAttribute("pIsAvailable")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			public string PIsAvailable {
				get; set;
			}
		}
		
		/// <summary>
		/// String mapping to a register
		/// </summary>
		[DescriptionAttribute("String mapping to a register")]
		[GeneratedCode("XmlSchemaClassGenerator", "2.1.1057.0")]
		[XmlTypeAttribute("StringRegType", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
		[DebuggerStepThroughAttribute()]
		[DesignerCategoryAttribute("code")]
		[DebuggerDisplayAttribute("{Name}")]
		[Serializable()]
		public class StringRegType :  MelraLin.Video.GenICam.GenApi.IStringRegType, MelraLin.Video.GenICam.GenApi.IRegisterElementTemplate, MelraLin.Video.GenICam.GenApi.INodeElementTemplate, MelraLin.Video.GenICam.GenApi.INodeInvalidators, MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate, MelraLin.Video.GenICam.GenApi.ITypeEx, IRegisterElementTemplate2, INodeAttributeTemplate2 {
			
			[XmlIgnoreAttribute()]
			private MelraLin.Video.GenICam.GenApi.AccessT _accessMode;			
			[XmlIgnoreAttribute()]
			private System.Collections.Generic.List<string> _address;			
			[XmlIgnoreAttribute()]
			private MelraLin.Video.GenICam.GenApi.CachingModeT _cachable;			
			[XmlIgnoreAttribute()]
			private System.Collections.Generic.List<IntSwissKnifeType> _intSwissKnife;			
			[XmlIgnoreAttribute()]
			private MelraLin.Video.GenICam.GenApi.NameSpaceT _nameSpace;			
			[XmlIgnoreAttribute()]
			private System.Collections.Generic.List<string> _pAddress;			
			[XmlIgnoreAttribute()]
			private System.Collections.Generic.List<string> _pError;			
			[XmlIgnoreAttribute()]
			private System.Collections.Generic.List<PIndexType> _pIndex;			
			[XmlIgnoreAttribute()]
			private System.Collections.Generic.List<string> _pInvalidator;			
			[XmlIgnoreAttribute()]
			private MelraLin.Video.GenICam.GenApi.VisibilityT _visibility;			
			[XmlIgnoreAttribute()]
			private MelraLin.Video.GenICam.GenApi.AccessT _imposedAccessMode = MelraLin.Video.GenICam.GenApi.AccessT.Rw;			
			[XmlIgnoreAttribute()]
			private MelraLin.Video.GenICam.GenApi.YesNoT _isDeprecated = MelraLin.Video.GenICam.GenApi.YesNoT.No;			
			[XmlIgnoreAttribute()]
			private MelraLin.Video.GenICam.GenApi.YesNoT _streamable = MelraLin.Video.GenICam.GenApi.YesNoT.No;
			
			public StringRegType() {
				this._pError = new System.Collections.Generic.List<string>();
				this._address = new System.Collections.Generic.List<string>();
				this._intSwissKnife = new System.Collections.Generic.List<IntSwissKnifeType>();
				this._pAddress = new System.Collections.Generic.List<string>();
				this._pIndex = new System.Collections.Generic.List<PIndexType>();
				this._pInvalidator = new System.Collections.Generic.List<string>();
			}
			
			[XmlElementAttribute("Length")]
			[RegularExpression("(0[xX][0-9A-Fa-f]+)|[1-9][0-9]*")]
			public string Length {
				get; set;
			}
			
			[XmlElementAttribute("pLength")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			public string PLength {
				get; set;
			}
			
			[XmlElementAttribute("AccessMode")]
			[Required()]
			public MelraLin.Video.GenICam.GenApi.AccessT AccessMode {
				get {
					return this._accessMode;
				}
				set {
					this._accessMode = value;
				}
			}
			
			[XmlElementAttribute("pCastAlias")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			public string PCastAlias {
				get; set;
			}
			
			[XmlElementAttribute("Streamable")]
			[DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.YesNoT.No)]
			public MelraLin.Video.GenICam.GenApi.YesNoT Streamable {
				get {
					return this._streamable;
				}
				set {
					this._streamable = value;
				}
			}
			
			[XmlElementAttribute("Address")]
			[RegularExpression("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
			public System.Collections.Generic.List<string> Address {
				get {
					return this._address;
				}
				private set {
					this._address = value;
				}
			}
			
			[XmlIgnoreAttribute()]
			public bool AddressSpecified {
				get {
					return (this.Address.Count != 0);
				}
			}
			
			[XmlElementAttribute("pPort")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			[Required()]
			public string PPort {
				get; set;
			}
			
			[XmlElementAttribute("Cachable")]
			[DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.CachingModeT.WriteThrough)]
			public MelraLin.Video.GenICam.GenApi.CachingModeT Cachable {
				get {
					return this._cachable;
				}
				set {
					this._cachable = value;
				}
			}
			
			[XmlElementAttribute("Extension")]
			public MelraLin.Video.GenICam.GenApi.ExtensionType Extension {
				get; set;
			}
			
			[XmlElementAttribute("ToolTip")]
			[MinLength(1)]
			public string ToolTip {
				get; set;
			}
			
			[XmlElementAttribute("Description")]
			[MinLength(1)]
			public string Description {
				get; set;
			}
			
			[XmlElementAttribute("DisplayName")]
			[MinLength(1)]
			public string DisplayName {
				get; set;
			}
			
			[XmlElementAttribute("Visibility")]
			[DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.VisibilityT.Beginner)]
			public MelraLin.Video.GenICam.GenApi.VisibilityT Visibility {
				get {
					return this._visibility;
				}
				set {
					this._visibility = value;
				}
			}
			
			[XmlElementAttribute("DocuURL")]
			[RegularExpression("http://.+")]
			public string DocuUrl {
				get; set;
			}
			
			[XmlElementAttribute("IsDeprecated")]
			[DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.YesNoT.No)]
			public MelraLin.Video.GenICam.GenApi.YesNoT IsDeprecated {
				get {
					return this._isDeprecated;
				}
				set {
					this._isDeprecated = value;
				}
			}
			
			[XmlElementAttribute("EventID")]
			[RegularExpression("([0-9A-Fa-f][0-9A-Fa-f])+")]
			public string EventId {
				get; set;
			}
			
			[XmlAttributeAttribute("ExposeStatic")]
			public MelraLin.Video.GenICam.GenApi.YesNoT ExposeStatic {
				get; set;
			}
			
			[XmlIgnoreAttribute()]
			public bool ExposeStaticSpecified {
				get; set;
			}
			
			[XmlElementAttribute("pIsAvailable")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			public string PIsAvailable {
				get; set;
			}
			
			[XmlElementAttribute("pIsLocked")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			public string PIsLocked {
				get; set;
			}
			
			[XmlElementAttribute("pBlockPolling")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			public string PBlockPolling {
				get; set;
			}
			
			[XmlElementAttribute("ImposedAccessMode")]
			[DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.AccessT.Rw)]
			public MelraLin.Video.GenICam.GenApi.AccessT ImposedAccessMode {
				get {
					return this._imposedAccessMode;
				}
				set {
					this._imposedAccessMode = value;
				}
			}
			
			[XmlElementAttribute("IntSwissKnife")]
			public System.Collections.Generic.List<IntSwissKnifeType> IntSwissKnife {
				get {
					return this._intSwissKnife;
				}
				private set {
					this._intSwissKnife = value;
				}
			}
			
			[XmlIgnoreAttribute()]
			public bool IntSwissKnifeSpecified {
				get {
					return (this.IntSwissKnife.Count != 0);
				}
			}
			
			[XmlElementAttribute("pAddress")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			public System.Collections.Generic.List<string> PAddress {
				get {
					return this._pAddress;
				}
				private set {
					this._pAddress = value;
				}
			}
			
			[XmlElementAttribute("pIndex")]
			public System.Collections.Generic.List<PIndexType> PIndex {
				get {
					return this._pIndex;
				}
				private set {
					this._pIndex = value;
				}
			}
			
			[XmlAttributeAttribute("MergePriority")]
			public MelraLin.Video.GenICam.GenApi.MergePriorityT MergePriority {
				get; set;
			}
			
			[XmlIgnoreAttribute()]
			public bool MergePrioritySpecified {
				get; set;
			}
			
			[XmlAttributeAttribute("Name")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			[Required()]
			public string Name {
				get; set;
			}
			
			[XmlAttributeAttribute("NameSpace")]
			[DefaultValueAttribute(MelraLin.Video.GenICam.GenApi.NameSpaceT.Custom)]
			public MelraLin.Video.GenICam.GenApi.NameSpaceT NameSpace {
				get {
					return this._nameSpace;
				}
				set {
					this._nameSpace = value;
				}
			}
			
			[XmlIgnoreAttribute()]
			public bool PAddressSpecified {
				get {
					return (this.PAddress.Count != 0);
				}
			}
			
			[XmlElementAttribute("pError")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			public System.Collections.Generic.List<string> PError {
				get {
					return this._pError;
				}
				private set {
					this._pError = value;
				}
			}
			
			[XmlElementAttribute("pAlias")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			public string PAlias {
				get; set;
			}
			
			[XmlIgnoreAttribute()]
			public bool PErrorSpecified {
				get {
					return (this.PError.Count != 0);
				}
			}
			
			[XmlIgnoreAttribute()]
			public bool PIndexSpecified {
				get {
					return (this.PIndex.Count != 0);
				}
			}
			
			[XmlElementAttribute("PollingTime")]
			[RegularExpression("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
			public string PollingTime {
				get; set;
			}
			
			[XmlElementAttribute("pInvalidator")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			public System.Collections.Generic.List<string> PInvalidator {
				get {
					return this._pInvalidator;
				}
				private set {
					this._pInvalidator = value;
				}
			}
			
			[XmlIgnoreAttribute()]
			public bool PInvalidatorSpecified {
				get {
					return (this.PInvalidator.Count != 0);
				}
			}
			
			[XmlElementAttribute("pIsImplemented")]
			[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
			public string PIsImplemented {
				get; set;
			}
		}
}
