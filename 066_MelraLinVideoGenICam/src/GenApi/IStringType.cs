/*
 * String node contract that adds only Streamable and ToolTip to IValueType.
 */
namespace MelraLin.Video.GenICam.GenApi;

public interface IStringType : INodeElementTemplate, INodeAttributeTemplate, IValueType
{
    YesNoT Streamable { get; set; }
    string ToolTip { get; set; }
}
