/*
 * Holds the node index shared by description types. Subclasses call Add and AddStructRegMapping
 * from their constructors, and callers then look nodes up by name. A dictionary gives lookup by
 * exact, case-sensitive name, while a parallel list keeps registration order for Nodes.
 */
using MelraLin.Video.GenICam.Exceptions;

namespace MelraLin.Video.GenICam;

public abstract class GenApiDescriptionBase : GenApi.IGenApiDescription
{
    public abstract GenApi.IRegisterDescription Description { get; }
    private readonly Dictionary<string, GenApi.INodeAttributeTemplate> _nodes = new(StringComparer.Ordinal);
    private readonly List<GenApi.INodeAttributeTemplate> _nodesList = new();
    public IReadOnlyList<GenApi.INodeAttributeTemplate> Nodes => _nodesList;

    private readonly List<GenApi.StructRegMapping> _structRegMappings = new();
    public IReadOnlyList<GenApi.StructRegMapping> StructRegMappings => _structRegMappings;

    public T Get<T>(string name) where T : class, GenApi.INodeAttributeTemplate
    {
        ArgumentNullException.ThrowIfNull(name);

        if (_nodes.TryGetValue(name, out var v))
        {
            // A node found under the wrong type is an error here. TryGet differs: it returns null
            // both when the name is absent and when the type does not match.
            return v as T
                ?? throw new InvalidOperationException(
                    $"GenICam node '{name}' is of type {v.GetType().FullName}, not {typeof(T).FullName}.");
        }

        throw new GenICamNodeNotFoundException(name);
    }

    public T? TryGet<T>(string name) where T : class, GenApi.INodeAttributeTemplate
    {
        ArgumentNullException.ThrowIfNull(name);

        return _nodes.TryGetValue(name, out var v)
            ? v as T
            : null;
    }

    protected void AddStructRegMapping(GenApi.StructRegMapping mapping)
    {
        ArgumentNullException.ThrowIfNull(mapping);
        _structRegMappings.Add(mapping);
    }

    protected void Add(IEnumerable<GenApi.INodeAttributeTemplate> nodes)
    {
        foreach (var node in nodes)
        {
            // Nodes are checked and stored one at a time, so if a later node fails, the earlier
            // nodes of the same call stay registered.
            if (string.IsNullOrEmpty(node.Name))
            {
                throw new InvalidOperationException(
                    "GenICam node of type " + node.GetType().FullName + " is missing a Name.");
            }

            if (_nodes.TryGetValue(node.Name, out var existing))
            {
                throw new InvalidOperationException(
                    $"Duplicate GenICam node name '{node.Name}'. " +
                    $"Existing type: {existing.GetType().FullName}; " +
                    $"duplicate type: {node.GetType().FullName}.");
            }

            // Both collections are updated together so Nodes and the dictionary hold the same set
            // of nodes.
            _nodes.Add(node.Name, node);
            _nodesList.Add(node);
        }
    }
}
