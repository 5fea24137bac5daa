namespace MelraLin.Video.GenICam.GenApi;

/// <summary>
/// A named node that also carries human-readable text: Name from the node attributes,
/// Description and DisplayName from the node elements.
/// </summary>
public interface ITypeEx : INodeAttributeTemplate, INodeElementTemplate
{
}
