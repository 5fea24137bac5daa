/*
 * Common base for value nodes that adds a PValue string to the node templates.
 */
namespace MelraLin.Video.GenICam.GenApi;


public interface IValueType : ITypeEx, INodeAttributeTemplate, INodeElementTemplate
{
	string PValue { get; set; }
}
