/*
 * Float node contract offering fixed float Min and Max next to their string counterparts PMin and
 * PMax.
 */
namespace MelraLin.Video.GenICam.GenApi;

public interface IFloatType : INodeElementTemplate, INodeAttributeTemplate, IValueType
{
    float Max { get; set; }
    float Min { get; set; }
    string PAlias { get; set; }
    string PIsAvailable { get; set; }
    string PIsImplemented { get; set; }
    string PIsLocked { get; set; }
    string PMax { get; set; }
    string PMin { get; set; }
    string PValue { get; set; }
    YesNoT Streamable { get; set; }
    string ToolTip { get; set; }
    string Unit { get; set; }

    /// <summary>
    /// These follow the XmlSerializer ...Specified pattern for Min and Max, so check them before
    /// relying on those two values.
    /// </summary>
    bool MinSpecified { get; set; }
    bool MaxSpecified { get; set; }

}
