using LiquidTechnologies.XmlObjects.Attribution;

namespace MelraLin.Video.GenICam.GenApi2
{
    /// <summary>
    /// Maps the schema's pIndexType: the name of the index node as text, with a fixed Offset or the
    /// node named by pOffset scaling the index.
    /// </summary>
    [LxSimpleComplexTypeDefinition("pIndexType", "http://www.genicam.org/GenApi/Version_1_1")]
    public class PIndexTypeCt
    {
        [LxAttribute("Offset", "", LxValueType.Value, XsdType.XsdString, Pattern = @"(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        public string Offset { get; set; }

        [LxAttribute("pOffset", "", LxValueType.Value, XsdType.XsdString, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string POffset { get; set; }

        [LxValue(LxValueType.Value, XsdType.XsdString, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string Value { get; set; } = "";
    }
}
