/*
 * Boolean node contract: a value node whose Value is read and written as a plain bool.
 */
namespace MelraLin.Video.GenICam.GenApi;

public interface IBooleanType : INodeAttributeTemplate, INodeElementTemplate, IValueType
{
    bool Value { get; set; }
}
