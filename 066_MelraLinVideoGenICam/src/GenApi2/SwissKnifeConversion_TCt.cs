/*
 * Maps the SwissKnifeConversion_t type: a required Input attribute holding an identifier, plus the
 * element's own text.
 */
using LiquidTechnologies.XmlObjects.Attribution;

namespace MelraLin.Video.GenICam.GenApi2
{
    [LxSimpleComplexTypeDefinition("SwissKnifeConversion_t", "http://www.genicam.org/GenApi/Version_1_1")]
    public class SwissKnifeConversion_TCt
    {
        [LxAttribute("Input", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string Input { get; set; } = "";
        /// <summary>
        /// Holds the element's text content, not a child element.
        /// </summary>
        [LxValue(LxValueType.Value, XsdType.XsdString)]
        public string Value { get; set; } = "";
    }
}
