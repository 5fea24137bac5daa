// Stand-in for LiquidTechnologies.XmlObjects.Runtime (XML data binding runtime): the runtime-requirements
// marker and the writer settings that the generated GenICam classes of MelraLin.Video.GenICam use.
using System;
using System.Collections.Generic;

namespace LiquidTechnologies.XmlObjects
{
	/// <summary>Licence terms the generated code was produced under.</summary>
	public enum LicenseTermsType
	{
		LiquidXmlStudio,
		UnlimitedGeneration,
	}

	/// <summary>Records the runtime version and licence the generated classes were produced for.</summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class LxRuntimeRequirementsAttribute : Attribute
	{
		public LxRuntimeRequirementsAttribute(string version, string vendor, string licenseKey, LicenseTermsType licenseTerms)
		{
			Version = version;
			Vendor = vendor;
			LicenseKey = licenseKey;
			LicenseTerms = licenseTerms;
		}

		public string Version { get; }
		public string Vendor { get; }
		public string LicenseKey { get; }
		public LicenseTermsType LicenseTerms { get; }
	}

	/// <summary>Settings for writing mapped objects as XML.</summary>
	public class LxWriterSettings
	{
		/// <summary>Namespace prefix -> namespace URI, declared on the written root element.</summary>
		public Dictionary<string, string> NamespaceMap { get; } = new Dictionary<string, string>();
	}
}
