using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Collections.Generic;
using MelraLin.Video.GenICam.GenApi;




namespace MelraLin.Video.GenICam.GenApi2{
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel;
	using System.CodeDom.Compiler;



	[DebuggerDisplay("{Name}")]
	[DebuggerStepThrough()]
	[GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.1.1057.0")]
	[System.ComponentModel.DesignerCategory("code")]
	[System.Xml.Serialization.XmlTypeAttribute("DcamLockType", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
	[Serializable()]
	[Description("Gets the address of a DCAM smart feature")]
	public class DcamLockType : IRegisterElementTemplate2, MelraLin.Video.GenICam.GenApi.INodeAttributeTemplate {
	
		[XmlIgnore()]
		private AccessT _accessMode;
		
		[XmlIgnore()]
		private AccessT _imposedAccessMode 	= AccessT.Rw;
	
		[XmlIgnore()]
		private List<string> _address;
		
		[XmlIgnore()]
		private CachingModeT _cachable;
		
		[XmlIgnore()]
		private YesNoT _isDeprecated = YesNoT.No;
		
		[XmlIgnore()]
		private List<IntSwissKnifeType> _intSwissKnife;
		
		[XmlIgnore()]
		private NameSpaceT _nameSpace;
		
		[XmlIgnore()]
		private List<string> _pAddress;
		
		[XmlIgnore()]
		private List<string> _pError;
		
		[XmlIgnore()]
		private List<PIndexType> _pIndex;
		
		[XmlIgnore()]
		private List<string> _pInvalidator;
		
		[XmlIgnore()]
		private YesNoT _streamable = YesNoT.No;
		
		[XmlIgnore()]
		private VisibilityT _visibility;
		
		public DcamLockType() {
			this._pError = new List<string>();
			this._address = new List<string>();
			this._intSwissKnife = new List<IntSwissKnifeType>();
			this._pAddress = new List<string>();
			this._pIndex = new List<PIndexType>();
			this._pInvalidator = new List<string>();
		}
		
		[RegularExpression("(0[xX][0-9A-Fa-f]+)|[1-9][0-9]*")]
		[XmlElement("Length")]
		public System.String Length {
			get ;
			set ;
		}
		
		[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
		[XmlElement("pLength")]
		public System.String PLength {
			get ;
			set ;
		}
		
		[Required()]
		[XmlElement("AccessMode")]
		public AccessT AccessMode {
			get {
				return this._accessMode;
			}
			set {
				this._accessMode = value;
			}
		}
		
		[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
		[XmlElement("pCastAlias")]
		public System.String PCastAlias {
			get ;
			set ;
		}
		
		[DefaultValue(YesNoT.No)]
		[XmlElement("Streamable")]
		public YesNoT Streamable {
			get {
				return this._streamable;
			}
			set {
				this._streamable = value;
			}
		}
		
		[RegularExpression("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
		[XmlElement("Address")]
		public List<string> Address {
			get {
				return this._address;
			}
			private set {
				this._address = value;
			}
		}
		
		[XmlIgnore()]
		public bool AddressSpecified {
			get {
				return (this.Address.Count != 0);
			}
		}
		
		[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
		[Required()]
		[XmlElement("pPort")]
		public System.String PPort  {
			get ;
			set ;
		}
		
		[DefaultValue(CachingModeT.WriteThrough)]
		[XmlElement("Cachable")]
		public CachingModeT Cachable {
			get {
				return this._cachable;
			}
			set {
				this._cachable = value;
			}
		}
		
		[XmlElement("Extension")]
		public ExtensionType Extension  {
			get ;
			set ;
		}
		
		[MinLength(1)]
		[XmlElement("ToolTip")]
		public System.String ToolTip  {
			get ;
			set ;
		}
		
		[MinLength(1)]
		[XmlElement("Description")]
		public System.String Description  {
			get ;
			set ;
		}
		
		[MinLength(1)]
		[XmlElement("DisplayName")]
		public System.String DisplayName  {
			get ;
			set ;
		}
		
		[DefaultValue(VisibilityT.Beginner)]
		[XmlElement("Visibility")]
		public VisibilityT Visibility {
			get {
				return this._visibility;
			}
			set {
				this._visibility = value;
			}
		}
		
		[RegularExpression("http://.+")]
		[XmlElement("DocuURL")]
		public System.String DocuUrl  {
			get ;
			set ;
		}
		
		[DefaultValue(YesNoT.No)]
		[XmlElement("IsDeprecated")]
		public YesNoT IsDeprecated {
			get {
				return this._isDeprecated;
			}
			set {
				this._isDeprecated = value;
			}
		}
		
		[RegularExpression("([0-9A-Fa-f][0-9A-Fa-f])+")]
		[XmlElement("EventID")]
		public System.String EventId  {
			get ;
			set ;
		}
		
		[XmlAttribute("ExposeStatic")]
		public YesNoT ExposeStatic {
			get ;
			set ;
		}
		
		[XmlIgnore()]
		public bool ExposeStaticSpecified {
			get ;
			set ;
		}
		
		[RegularExpression("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
		[XmlElement("PollingTime")]
		public System.String PollingTime  {
			get ;
			set ;
		}
		
		[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
		[XmlElement("pInvalidator")]
		public List<string> PInvalidator {
			get {
				return this._pInvalidator;
			}
			private set {
				this._pInvalidator = value;
			}
		}
		
		[RegularExpression("(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
		[Required()]
		[XmlElement("FeatureID")]
		public System.String FeatureId  {
			get ;
			set ;
		}
		
		[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
		[XmlElement("pIsAvailable")]
		public System.String PIsAvailable  {
			get ;
			set ;
		}
		
		[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
		[XmlElement("pIsLocked")]
		public System.String PIsLocked  {
			get ;
			set ;
		}
		
		[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
		[XmlElement("pBlockPolling")]
		public System.String PBlockPolling  {
			get ;
			set ;
		}
		
		[DefaultValue(AccessT.Rw)]
		[XmlElement("ImposedAccessMode")]
		public AccessT ImposedAccessMode {
			get {
				return this._imposedAccessMode;
			}
			set {
				this._imposedAccessMode = value;
			}
		}
		
		[XmlElement("IntSwissKnife")]
		public List<IntSwissKnifeType> IntSwissKnife {
			get {
				return this._intSwissKnife;
			}
			private set {
				this._intSwissKnife = value;
			}
		}
		
		[XmlIgnore()]
		public bool IntSwissKnifeSpecified {
			get {
				return (this.IntSwissKnife.Count != 0);
			}
		}
		
		[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
		[XmlElement("pAddress")]
		public List<string> PAddress {
			get {
				return this._pAddress;
			}
			private set {
				this._pAddress = value;
			}
		}
		
		[XmlElement("pIndex")]
		public List<PIndexType> PIndex {
			get {
				return this._pIndex;
			}
			private set {
				this._pIndex = value;
			}
		}
		
		[XmlAttribute("MergePriority")]
		public MergePriorityT MergePriority {
			get ;
			set ;
		}
		
		[XmlIgnore()]
		public bool MergePrioritySpecified {
			get ;
			set ;
		}
		
		[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
		[Required()]
		[XmlAttribute("Name")]
		public System.String Name  {
			get ;
			set ;
		}
		
		[DefaultValue(NameSpaceT.Custom)]
		[XmlAttribute("NameSpace")]
		public NameSpaceT NameSpace {
			get {
				return this._nameSpace;
			}
			set {
				this._nameSpace = value;
			}
		}
		
		[XmlIgnore()]
		public bool PAddressSpecified {
			get {
				return (this.PAddress.Count != 0);
			}
		}
		
		[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
		[XmlElement("pError")]
		public List<string> PError {
			get {
				return this._pError;
			}
			private set {
				this._pError = value;
			}
		}
		
		[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
		[XmlElement("pAlias")]
		public System.String PAlias  {
			get ;
			set ;
		}
		
		[XmlIgnore()]
		public bool PErrorSpecified {
			get {
				return (this.PError.Count != 0);
			}
		}
		
		[XmlIgnore()]
		public bool PIndexSpecified {
			get {
				return (this.PIndex.Count != 0);
			}
		}
		
		[XmlIgnore()]
		public bool PInvalidatorSpecified {
			get {
				return (this.PInvalidator.Count != 0);
			}
		}
		
		[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
		[XmlElement("pIsImplemented")]
		public System.String PIsImplemented  {
			get ;
			set ;
		}
		
		[RegularExpression("(0[xX][0-9A-Fa-f]+)|[0-9]+")]
		[XmlElement("Timeout")]
		public System.String Timeout  {
			get ;
			set ;
		}
	}
}
