/*
 * Formula node contract in which Formula holds the expression as a plain string.
 */
namespace MelraLin.Video.GenICam.GenApi;


public interface ISwissKnifeType : INodeElementTemplate, INodeAttributeTemplate, ITypeEx
{
    string Formula { get; set; }
}
