/*
 * Integer node contract in which Inc is a string and limits exist only as PMin and PMax strings,
 * so any numeric range has to be resolved by the user.
 */
namespace MelraLin.Video.GenICam.GenApi;

public interface IIntegerType : INodeElementTemplate, INodeAttributeTemplate, IValueType
{
    string Inc { get; set; }
    string PAlias { get; set; }
    string PInc { get; set; }
    string PIsAvailable { get; set; }
    string PIsImplemented { get; set; }
    string PIsLocked { get; set; }
    string PMax { get; set; }
    string PMin { get; set; }
    string PValue { get; set; }
    string ToolTip { get; set; }
}
