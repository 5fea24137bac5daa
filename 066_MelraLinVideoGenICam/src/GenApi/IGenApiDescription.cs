using System.Collections.Generic;

namespace MelraLin.Video.GenICam.GenApi;

/// <summary>
/// Read Interface to GenApi Description
/// </summary>
public interface IGenApiDescription
{
    /// <summary>
    /// Returns the Register description
    /// </summary>
    public IRegisterDescription Description { get; }

    /// <summary>
    /// Returns nodes from XML
    /// </summary>
    public IReadOnlyList<INodeAttributeTemplate> Nodes { get; }

    /// <summary>
    /// Returns StructReg mappings from XML for Struct nodes
    /// </summary>
    public IReadOnlyList<StructRegMapping> StructRegMappings { get; }

    /// <summary>
    /// Get node by name
    /// </summary>
    public T Get<T>(string name) where T : class, INodeAttributeTemplate;

    /// <summary>
    /// Try get nodeby name
    /// </summary>
    public T TryGet<T>(string name) where T : class, INodeAttributeTemplate;
}
