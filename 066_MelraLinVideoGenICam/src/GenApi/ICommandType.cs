/*
 * Command node contract; it declares CommandValue, PValue and Value as strings itself, because it
 * does not extend IValueType.
 */
namespace MelraLin.Video.GenICam.GenApi;

public interface ICommandType : INodeElementTemplate, INodeAttributeTemplate, ITypeEx
{
    public string CommandValue { get; set; }
    public string PValue { get; set; }

    public string Value { get; set; }
}
