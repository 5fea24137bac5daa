/*
 * Binds the GenApi schema's IntConverterType to a plain class through attributes: each property is
 * tied to one element or attribute in the GenApi namespace, with its occurrence count, minimum
 * length and name pattern recorded in that attribute.
 */
using LiquidTechnologies.XmlObjects.Attribution;

namespace MelraLin.Video.GenICam.GenApi2
{
    /// <summary>
    /// Maps the schema's IntConverterType: an integer node whose value is FormulaFrom applied to the
    /// node named by pValue (FormulaTo converts back).
    /// </summary>
    [LxSimpleComplexTypeDefinition("IntConverterType", "http://www.genicam.org/GenApi/Version_1_1")]
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class IntConverterTypeCt
    {
        /// <summary>
        /// Optional and at most once; MinLength 1 means a present but empty element does not
        /// satisfy the schema, and the property stays null when absent.
        /// </summary>
        [LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
        public string Description { get; set; }

        [LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1)]
        public string DisplayName { get; set; }

        /// <summary>
        /// The two formulas and pValue are required exactly once, so they start as empty strings
        /// rather than null.
        /// </summary>
        [LxElementValue("FormulaTo", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 1, MaxOccurs = 1)]
        public string FormulaTo { get; set; } = "";

        [LxElementValue("FormulaFrom", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 1, MaxOccurs = 1)]
        public string FormulaFrom { get; set; } = "";

        /// <summary>
        /// The pattern needs a letter first, then letters, digits or underscores: "Width2" matches,
        /// "2Width" does not.
        /// </summary>
        [LxElementValue("pValue", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 1, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PValue { get; set; } = "";

        [LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
        public string ToolTip { get; set; }

        /// <summary>
        /// An attribute with no namespace, unlike the elements above.
        /// </summary>
        [LxAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string Name { get; set; } = "";
    }
}
