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
	[System.Xml.Serialization.XmlTypeAttribute("EnumEntryType", Namespace="http://www.genicam.org/GenApi/Version_1_1")]
	[Serializable()]
	[Description("Possible value of an Enumeration node")]
	public class EnumEntryType : IEnumEntryType, ITypeEx, INodeElementTemplate2, INodeAttributeTemplate2 {
	
		[XmlIgnore()]
		private AccessT _imposedAccessMode 	= AccessT.Rw;
	
		[XmlIgnore()]
		private YesNoT _isDeprecated = YesNoT.No;
		
		[XmlIgnore()]
		private YesNoT _isSelfClearing = YesNoT.No;
		
		[XmlIgnore()]
		private NameSpaceT _nameSpace;
		
		[XmlIgnore()]
		private List<string> _pError;
		
		[XmlIgnore()]
		private List<string> _pInvalidator;
		
		[XmlIgnore()]
		private VisibilityT _visibility;
		
		public EnumEntryType() {
			this._pError = new List<string>();
			this._pInvalidator = new List<string>();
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
		
		[XmlElement("NumericValue")]
		public float NumericValue {
			get ;
			set ;
		}
		
		[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
		[XmlElement("Symbolic")]
		public System.String Symbolic  {
			get ;
			set ;
		}
		
		[DefaultValue(YesNoT.No)]
		[XmlElement("IsSelfClearing")]
		public YesNoT IsSelfClearing {
			get {
				return this._isSelfClearing;
			}
			set {
				this._isSelfClearing = value;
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
		[XmlElement("Value")]
		public System.String Value  {
			get ;
			set ;
		}
		
		[XmlIgnore()]
		public bool NumericValueSpecified {
			get ;
			set ;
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
		
		[RegularExpression("[A-Za-z][0-9A-Za-z_]*")]
		[XmlElement("pCastAlias")]
		public System.String PCastAlias  {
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
	}
}
