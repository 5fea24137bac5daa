// Stand-in for LiquidTechnologies.XmlObjects.Runtime (XML data binding runtime): the mapping attributes that
// the generated GenICam classes of MelraLin.Video.GenICam carry. They record the XML name, namespace, value
// kind and schema facets of each mapped member (the GenICam files are read through System.Xml.Serialization).
using System;

namespace LiquidTechnologies.XmlObjects.Attribution
{
	/// <summary>How the text of a mapped value is turned into the member's value.</summary>
	public enum LxValueType
	{
		Value,
		String,
		Enum,
		EnumName,
		Enumeration,
		EnumerationValue,
		Object,
		@string,
		@enum,
	}

	/// <summary>The XML Schema type a mapped value was declared with.</summary>
	public enum XsdType
	{
		XsdString,
		XsdToken,
		XsdNormalizedString,
		XsdNmToken,
		XsdQName,
		XsdEnum,
		XsdInt,
		XsdInteger,
		XsdUnsignedInt,
		XsdNonNegativeInteger,
		XsdPositiveInteger,
		XsdFloat,
		XsdDouble,
		String,
		Token,
		NormalizedString,
		NMTOKEN,
		Enum,
		Enumeration,
		Boolean,
		Int,
		Integer,
		Long,
		UnsignedInt,
		Float,
		@string,
		@enum,
	}

	/// <summary>Schema whiteSpace facet: what is done to the text before it is read.</summary>
	public enum WhiteSpaceType
	{
		Preserve,
		@replace,
		Collapse,
		Trim,
	}

	/// <summary>Where an element definition is declared in the schema.</summary>
	public enum ElementScopeType
	{
		Global,
		GlobalElement,
		Local,
		LocalElement,
		Type,
	}

	/// <summary>Marks a class as the mapping of a named complex type.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
	public sealed class LxSimpleComplexTypeDefinitionAttribute : Attribute
	{
		public LxSimpleComplexTypeDefinitionAttribute(string name, string targetNamespace)
		{
			Name = name;
			TargetNamespace = targetNamespace;
		}

		public string Name { get; }
		public string TargetNamespace { get; }
	}

	/// <summary>Marks a class as the mapping of an element definition.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
	public sealed class LxSimpleElementDefinitionAttribute : Attribute
	{
		public LxSimpleElementDefinitionAttribute(string name, string targetNamespace, ElementScopeType scope)
		{
			Name = name;
			TargetNamespace = targetNamespace;
			Scope = scope;
		}

		public string Name { get; }
		public string TargetNamespace { get; }
		public ElementScopeType Scope { get; }
	}

	/// <summary>Schema facets shared by the value mappings.</summary>
	public abstract class LxValueFacetsAttribute : Attribute
	{
		protected LxValueFacetsAttribute(LxValueType valueType, XsdType xsdType)
		{
			ValueType = valueType;
			XsdType = xsdType;
		}

		public LxValueType ValueType { get; }
		public XsdType XsdType { get; }
		/// <summary>Regular expression the whole text must match (schema pattern facet), or null.</summary>
		public string Pattern { get; set; }
		/// <summary>Text used when the value is absent, or null.</summary>
		public string Default { get; set; }
		public WhiteSpaceType WhiteSpace { get; set; } = WhiteSpaceType.Preserve;
		/// <summary>Minimum text length (schema minLength facet, as written in the schema), or null.</summary>
		public string MinLength { get; set; }
	}

	/// <summary>Maps a member to a simple-content child element.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
	public sealed class LxElementValueAttribute : LxValueFacetsAttribute
	{
		public LxElementValueAttribute(string name, string targetNamespace, LxValueType valueType, XsdType xsdType)
			: base(valueType, xsdType)
		{
			Name = name;
			TargetNamespace = targetNamespace;
		}

		public string Name { get; }
		public string TargetNamespace { get; }
		public int MinOccurs { get; set; } = 1;
		public int MaxOccurs { get; set; } = 1;
	}

	/// <summary>Maps a member to an XML attribute.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
	public sealed class LxAttributeAttribute : LxValueFacetsAttribute
	{
		public LxAttributeAttribute(string name, string targetNamespace, LxValueType valueType, XsdType xsdType)
			: base(valueType, xsdType)
		{
			Name = name;
			TargetNamespace = targetNamespace;
		}

		public string Name { get; }
		public string TargetNamespace { get; }
		public bool Required { get; set; }
	}

	/// <summary>Maps a member to the text content of the element itself.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
	public sealed class LxValueAttribute : LxValueFacetsAttribute
	{
		public LxValueAttribute(LxValueType valueType, XsdType xsdType)
			: base(valueType, xsdType)
		{
		}
	}

	/// <summary>Maps a member to a complex-content child element.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
	public sealed class LxElementCtAttribute : Attribute
	{
		public LxElementCtAttribute(string name, string targetNamespace)
		{
			Name = name;
			TargetNamespace = targetNamespace;
		}

		public string Name { get; }
		public string TargetNamespace { get; }
		public int MinOccurs { get; set; } = 1;
		public int MaxOccurs { get; set; } = 1;
	}

	/// <summary>Maps a member to a child element named by the element definition of its type.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
	public sealed class LxElementRefAttribute : Attribute
	{
		public int MinOccurs { get; set; } = 1;
		public int MaxOccurs { get; set; } = 1;
	}

	/// <summary>Maps a member to any child elements (xs:any) of the given namespace.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
	public sealed class LxElementAnyAttribute : Attribute
	{
		public string TargetNamespaceUri { get; set; }
		public int MinOccurs { get; set; } = 1;
		public int MaxOccurs { get; set; } = 1;
	}

	/// <summary>The XML text of an enum member.</summary>
	[AttributeUsage(AttributeTargets.Field, Inherited = false)]
	public sealed class LxEnumValueAttribute : Attribute
	{
		public LxEnumValueAttribute(string value)
		{
			Value = value;
		}

		public string Value { get; }
	}
}
