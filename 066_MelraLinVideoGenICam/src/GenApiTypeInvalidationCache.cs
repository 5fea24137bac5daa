/*
 * Builds a directed graph over the nodes of a GenICam GenApi description, in which an edge from A
 * to B means a change to A makes B stale. It uses that graph to call registered listeners when a
 * node is invalidated. The constructor walks every node once and resolves its named references
 * into edges: invalidators, value, state, register, index, bounds, command, alias and selection
 * pointers. It then adds edges inherited from StructReg mappings and from enumeration entries, and
 * any reference that cannot be resolved throws InvalidOperationException during construction.
 * Invalidate walks out-edges depth first from the given node, caches that order per root, and
 * calls the listeners of each node reached, root first.
 */
using System.Collections.Concurrent;
using System.Reactive.Disposables;
using MotionCatalyst.Logging;
using QuikGraph;
using QuikGraph.Graphviz;

namespace MelraLin.Video.GenICam;

/// <summary>
/// Edges are added only during construction; afterwards only the listener map changes, which is
/// what lets a traversal order be memoised per root.
/// </summary>
public sealed class GenApiTypeInvalidationCache : GenApi.IGenApiTypeInvalidationCache
{
    /// <summary>
    /// Every reference name is resolved through TryGet on this description, and its Nodes
    /// collection drives the construction walk and the enumeration pass.
    /// </summary>
    private readonly GenApi.IGenApiDescription _genApiDescription;
    /// <summary>
    /// Edges point from the node whose change matters to the node that must be invalidated. An
    /// invalidator or a referenced value points at the node that uses it, while a selector points
    /// at the nodes it selects. The false argument disables parallel edges.
    /// </summary>
    private readonly AdjacencyGraph<GenApi.INodeAttributeTemplate, STaggedEdge<GenApi.INodeAttributeTemplate, NodeRelationShipEnum>> _graph;
    /// <summary>
    /// Listeners keyed by node; a node may hold several actions, and they run only when that node
    /// appears in some invalidation order.
    /// </summary>
    private readonly ConcurrentMultiDictionary<GenApi.INodeAttributeTemplate, Action<GenApi.INodeAttributeTemplate>> _toNotify = new();
    // Traversal order from each invalidated root. Pure graph data; built once per root.
    private readonly ConcurrentDictionary<GenApi.INodeAttributeTemplate, GenApi.INodeAttributeTemplate[]> _traversalCache = new(concurrencyLevel: 1, capacity: 64);

    /// <summary>
    /// The tag only labels edges in the Graphviz export; traversal follows both kinds alike.
    /// </summary>
    private enum NodeRelationShipEnum { Invalidator, Dependency }
    
    public GenApiTypeInvalidationCache(GenApi.IGenApiDescription genApiDescription)
    {
        _genApiDescription = genApiDescription ?? throw new ArgumentNullException(nameof(genApiDescription));
        _graph = new AdjacencyGraph<GenApi.INodeAttributeTemplate, STaggedEdge<GenApi.INodeAttributeTemplate, NodeRelationShipEnum>>(false);

        // Shared across the whole walk, so a node already reached as another node's dependency is
        // not processed again when the outer loop gets to it.
        var processed = new HashSet<GenApi.INodeAttributeTemplate>(_genApiDescription.Nodes.Count);
        foreach (var node in _genApiDescription.Nodes)
        {
            AddDependenciesToLookup(node, processed);
        }

        // These passes run after the main walk because they attach edges only to StructReg entries
        // that are already vertices; run earlier, entries not yet added would be skipped.
        AppendStructRegInheritedEdges();
        AppendEnumEntryStateEdges();
    }

    private void AppendEnumEntryStateEdges()
    {
        // One list is reused for every entry and cleared before each fill, so references from one
        // entry never carry over into the next.
        var dependencies = new List<GenApi.INodeAttributeTemplate>();
        foreach (var node in _genApiDescription.Nodes)
        {
            if (node is not GenApi.IEnumerationType enumerationType)
                continue;

            foreach (var entry in enumerationType.Entries)
            {
                dependencies.Clear();
                AppendEnumEntryStateDependencies(entry, dependencies);
                foreach (var dependency in dependencies)
                {
                    // The edge runs from the referenced state node to the enumeration itself, not
                    // to the entry, so a change to any entry's availability, implementation or
                    // lock target invalidates the whole enumeration.
                    AddDependencyEdge(dependency, node);
                }
            }
        }
    }

    private void AppendEnumEntryStateDependencies(GenApi.IEnumEntryType entry, List<GenApi.INodeAttributeTemplate> dst)
    {
        // A null or empty pointer means the entry has no such condition; only non-empty names are
        // resolved, and an unknown name throws.
        if (!string.IsNullOrEmpty(entry.PIsAvailable))
            dst.Add(ResolveEnumEntryReference(entry, "pIsAvailable", entry.PIsAvailable));
        if (!string.IsNullOrEmpty(entry.PIsImplemented))
            dst.Add(ResolveEnumEntryReference(entry, "pIsImplemented", entry.PIsImplemented));
        if (!string.IsNullOrEmpty(entry.PIsLocked))
            dst.Add(ResolveEnumEntryReference(entry, "pIsLocked", entry.PIsLocked));
    }

    /// <summary>
    /// Same lookup as ResolveReference; only the error text differs, naming the entry in angle
    /// brackets as the source.
    /// </summary>
    private GenApi.INodeAttributeTemplate ResolveEnumEntryReference(GenApi.IEnumEntryType entry, string referenceName, string targetName)
    {
        var target = _genApiDescription.TryGet<GenApi.INodeAttributeTemplate>(targetName);
        if (target is null)
            throw new InvalidOperationException($"GenICam reference not found: <EnumEntry {entry.Name}>.{referenceName} -> {targetName}");
        return target;
    }

    private void AppendStructRegInheritedEdges()
    {
        var invalidators = new List<GenApi.INodeAttributeTemplate>();
        var dependencies = new List<GenApi.INodeAttributeTemplate>();
        // For each mapping, the StructReg's pInvalidator and state pointers are resolved once and
        // then copied onto every entry it contains, so each entry is invalidated as if it had
        // declared them itself.
        foreach (var mapping in _genApiDescription.StructRegMappings)
        {
            invalidators.Clear();
            // Resolution happens before entries are checked, so a dangling reference throws even
            // when none of the mapping's entries is in the graph.
            AppendStructRegInvalidators(mapping, invalidators);

            dependencies.Clear();
            AppendStructRegStateDependencies(mapping, dependencies);

            foreach (var entry in mapping.Entries)
            {
                // Null entries and entries that are not vertices are skipped, so this pass never
                // adds entry vertices of its own.
                if (entry is not null && _graph.ContainsVertex(entry))
                {
                    foreach (var invalidator in invalidators)
                    {
                        AddInvalidatorEdge(invalidator, entry);
                    }
                    foreach (var dependency in dependencies)
                    {
                        AddDependencyEdge(dependency, entry);
                    }
                }
            }
        }
    }

    private void AppendStructRegInvalidators(GenApi.StructRegMapping mapping, List<GenApi.INodeAttributeTemplate> dst)
    {
        foreach (var targetName in mapping.StructReg.PInvalidator)
            dst.Add(ResolveStructRegReference(mapping, "pInvalidator", targetName));
    }

    private void AppendStructRegStateDependencies(GenApi.StructRegMapping mapping, List<GenApi.INodeAttributeTemplate> dst)
    {
        var structReg = mapping.StructReg;
        if (!string.IsNullOrEmpty(structReg.PIsAvailable))
            dst.Add(ResolveStructRegReference(mapping, "pIsAvailable", structReg.PIsAvailable));
        if (!string.IsNullOrEmpty(structReg.PIsImplemented))
            dst.Add(ResolveStructRegReference(mapping, "pIsImplemented", structReg.PIsImplemented));
        if (!string.IsNullOrEmpty(structReg.PIsLocked))
            dst.Add(ResolveStructRegReference(mapping, "pIsLocked", structReg.PIsLocked));
    }

    private GenApi.INodeAttributeTemplate ResolveStructRegReference(GenApi.StructRegMapping mapping, string referenceName, string targetName)
    {
        var target = _genApiDescription.TryGet<GenApi.INodeAttributeTemplate>(targetName);
        if (target is null)
            throw new InvalidOperationException($"GenICam reference not found: {StructRegContext(mapping)}.{referenceName} -> {targetName}");
        return target;
    }

    /// <summary>
    /// The error context uses the first entry's name: a StructReg whose first entry is Width yields
    /// "&lt;StructReg of Width&gt;". With no entries, a null first entry or a null name, it falls
    /// back to "&lt;StructReg&gt;".
    /// </summary>
    private static string StructRegContext(GenApi.StructRegMapping mapping)
    {
        var contained = mapping.Entries.Count > 0 ? mapping.Entries[0]?.Name : null;
        return contained is not null ? $"<StructReg of {contained}>" : "<StructReg>";
    }

    /// <summary>
    /// Adds source to target tagged Invalidator unless an equal edge is already recorded;
    /// AddVerticesAndEdge also adds either endpoint that is missing.
    /// </summary>
    private void AddInvalidatorEdge(GenApi.INodeAttributeTemplate source, GenApi.INodeAttributeTemplate target)
    {
        var edge = new STaggedEdge<GenApi.INodeAttributeTemplate, NodeRelationShipEnum>(source, target, NodeRelationShipEnum.Invalidator);
        if (_graph.TryGetEdges(source, target, out var existing) && existing.Contains(edge))
            return;
        _graph.AddVerticesAndEdge(edge);
    }

    /// <summary>
    /// Twin of AddInvalidatorEdge, differing only in the Dependency tag.
    /// </summary>
    private void AddDependencyEdge(GenApi.INodeAttributeTemplate source, GenApi.INodeAttributeTemplate target)
    {
        var edge = new STaggedEdge<GenApi.INodeAttributeTemplate, NodeRelationShipEnum>(source, target, NodeRelationShipEnum.Dependency);
        if (_graph.TryGetEdges(source, target, out var existing) && existing.Contains(edge))
            return;
        _graph.AddVerticesAndEdge(edge);
    }
    
    /// <summary>
    /// Adds node as a vertex, then its incoming invalidator and dependency edges and its outgoing
    /// selection edges. The processed set stops repeat visits and ends reference cycles. Only
    /// dependencies recurse, and only when their edge was new; invalidators and selected nodes
    /// become vertices through AddVerticesAndEdge but get their own edges only when the
    /// constructor's loop reaches them.
    /// </summary>
    private void AddDependenciesToLookup(GenApi.INodeAttributeTemplate node, HashSet<GenApi.INodeAttributeTemplate> processed)
    {
        if (!processed.Add(node))
            return;
        
        _graph.AddVertex(node);

        // One list is reused for the three kinds of reference and cleared between them.
        var dependencies = new List<GenApi.INodeAttributeTemplate>();

        AppendInvalidators(node, dependencies);
        for (var index = 0; index < dependencies.Count; index++)
        {
            GenApi.INodeAttributeTemplate? invalidator = dependencies[index];
            // The invalidator points at this node, so invalidating the invalidator reaches node.
            STaggedEdge<GenApi.INodeAttributeTemplate, NodeRelationShipEnum> edge = new(invalidator, node, NodeRelationShipEnum.Invalidator);
            if (!_graph.TryGetEdges(invalidator, node, out var existingEdges) || !existingEdges.Contains(edge))
                _graph.AddVerticesAndEdge(edge);
        }
        
        dependencies.Clear();
        AppendDependencies(node, dependencies);
        for (var index = 0; index < dependencies.Count; index++)
        {
            GenApi.INodeAttributeTemplate? dependency = dependencies[index];
            // Same direction as for invalidators: a change to something node reads invalidates
            // node.
            STaggedEdge<GenApi.INodeAttributeTemplate, NodeRelationShipEnum> edge = new(dependency, node, NodeRelationShipEnum.Dependency);
            if (!_graph.TryGetEdges(dependency, node, out var existingEdges) || !existingEdges.Contains(edge))
            {
                _graph.AddVerticesAndEdge(edge);
                // Recursion depth grows with the length of a dependency chain.
                AddDependenciesToLookup(dependency, processed);
            }
        }

        dependencies.Clear();
        AppendSelected(node, dependencies);
        for (var index = 0; index < dependencies.Count; index++)
        {
            GenApi.INodeAttributeTemplate? selected = dependencies[index];
            // Reversed direction, because node is the selector here. Example: S with pSelected
            // [Gain, Offset] gives S to Gain and S to Offset, so Invalidate(S) notifies S and then
            // both selected nodes.
            STaggedEdge<GenApi.INodeAttributeTemplate, NodeRelationShipEnum> edge = new(node, selected, NodeRelationShipEnum.Dependency);
            if (!_graph.TryGetEdges(node, selected, out var existingEdges) || !existingEdges.Contains(edge))
                _graph.AddVerticesAndEdge(edge);
        }
    }

    /// <summary>
    /// Notifies the listeners of node and of every node reachable from it along out-edges, each
    /// once, synchronously on the calling thread. An exception from a listener propagates and stops
    /// the nodes after it. GetOrAdd may run ComputeTraversal more than once for the same root under
    /// contention, but each run yields the same order, so whichever array is stored is equivalent.
    /// </summary>
    public void Invalidate(GenApi.INodeAttributeTemplate node)
    {
        ArgumentNullException.ThrowIfNull(node);

        // The graph is not mutated after construction, so the traversal from a node is fixed.
        // Memoising it per node avoids re-walking the graph on every invalidation.
        GenApi.INodeAttributeTemplate[] order = _traversalCache.GetOrAdd(node, ComputeTraversal);

        // Read once per call so the level check is not repeated per node, and the interpolated
        // message is only built when tracing is on.
        bool traceEnabled = Log.Video.IsTraceEnabled;
        for (var index = 0; index < order.Length; index++)
        {
            GenApi.INodeAttributeTemplate current = order[index];

            if (traceEnabled)
                Log.Video.Trace($"Invalidating node {current.Name}");
            NotifyListenersNodeInvalidated(current);
        }
    }

    /// <summary>
    /// A fresh visited set per root keeps each cached array independent of other roots, with the
    /// root always first. Example: with edges Y to X and X to Z, root Y yields [Y, X, Z] and root X
    /// yields [X, Z].
    /// </summary>
    private GenApi.INodeAttributeTemplate[] ComputeTraversal(GenApi.INodeAttributeTemplate root)
    {
        var visited = new HashSet<GenApi.INodeAttributeTemplate>();
        var invalidationOrder = new List<GenApi.INodeAttributeTemplate>();
        CollectInvalidationOrder(root, visited, invalidationOrder);
        return invalidationOrder.ToArray();
    }
    
    private void CollectInvalidationOrder(
        GenApi.INodeAttributeTemplate node,
        HashSet<GenApi.INodeAttributeTemplate> visited,
        List<GenApi.INodeAttributeTemplate> order)
    {
        // Marking before recursing makes cycles terminate and lists a node reachable by two paths
        // only once, at its first position.
        if (!visited.Add(node))
            return;

        // Preorder: a node is recorded before the nodes it invalidates, so along any path the
        // upstream node is notified first.
        order.Add(node);

        // TryGetOutEdges fails for a vertex not in the graph, so invalidating an unknown node
        // notifies only that node's own listeners.
        if (_graph.TryGetOutEdges(node, out var outEdges))
        {
            foreach (var edge in outEdges)
            {
                CollectInvalidationOrder(edge.Target, visited, order);
            }
        }
    }

    private void NotifyListenersNodeInvalidated(GenApi.INodeAttributeTemplate node)
    {
        // Nodes without listeners are skipped; each action receives the invalidated node itself.
        if (!_toNotify.TryGetValues(node, out var actions))
            return;
        
        foreach (var action in actions)
        {
            action(node);
        }
    }

    /// <summary>
    /// Writes the graph in Graphviz DOT format to filePath. Vertices are labelled with the node's
    /// ToString, and edges with their tag name, Invalidator or Dependency.
    /// </summary>
    public void ExportToDotFile(string filePath)
    {
        var algo = new GraphvizAlgorithm<GenApi.INodeAttributeTemplate, STaggedEdge<GenApi.INodeAttributeTemplate, NodeRelationShipEnum>>(_graph);

        algo.FormatVertex += (_, args) =>
        {
            args.VertexFormat.Label = args.Vertex.ToString()!;
        };

        algo.FormatEdge += (_, args) =>
        {
            args.EdgeFormat.Label.Value = args.Edge.Tag.ToString()!;
        };

        algo.Generate(new FileDotEngine(), filePath);
    }

    /// <summary>
    /// Nothing checks that node is in the graph; a listener on an unknown node still fires if that
    /// node itself is invalidated. Disposal removes the same node and action pair, with action
    /// passed through as the Rx state argument while node is captured by the lambda, and Rx runs
    /// the removal at most once.
    /// </summary>
    public IDisposable RegisterForInvalidationNotification(GenApi.INodeAttributeTemplate node, Action<GenApi.INodeAttributeTemplate> action)
    {
        ArgumentNullException.ThrowIfNull(node);
        ArgumentNullException.ThrowIfNull(action);

        _toNotify.Add(node, action);

        return Disposable.Create(action, action_ =>
        {
            _toNotify.Remove(node, action_);
        });
    }

    /// <summary>
    /// Collects every node whose change invalidates node. The collectors only append, so the same
    /// target can appear twice, and the caller's existing-edge check then drops the repeat.
    /// </summary>
    private void AppendDependencies(GenApi.INodeAttributeTemplate node, List<GenApi.INodeAttributeTemplate> dst)
    {
        AppendExpressionDependencies(node, dst);
        AppendStateDependencies(node, dst);
        AppendRegisterDependencies(node, dst);
        AppendBoundsDependencies(node, dst);
        AppendCommandDependencies(node, dst);
        AppendAliasDependencies(node, dst);
    }
    
    private void AppendAliasDependencies(GenApi.INodeAttributeTemplate node, List<GenApi.INodeAttributeTemplate> dst)
    {
        // pAlias is read from any GenApi.INodeElementTemplate, pCastAlias only from
        // GenApi2.INodeElementTemplate2.
        if (node is GenApi.INodeElementTemplate aliasSource && !string.IsNullOrEmpty(aliasSource.PAlias))
            dst.Add(ResolveReference(node, "pAlias", aliasSource.PAlias));

        if (node is GenApi2.INodeElementTemplate2 castAliasSource && !string.IsNullOrEmpty(castAliasSource.PCastAlias))
            dst.Add(ResolveReference(node, "pCastAlias", castAliasSource.PCastAlias));
    }

    private void AppendExpressionDependencies(GenApi.INodeAttributeTemplate node, List<GenApi.INodeAttributeTemplate> dst)
    {
        // The first matching case wins, so the IValueType case at the end adds pValue only for
        // nodes not matched by one of the expression or converter types above. Each pVariable
        // entry's Value is the referenced node name.
        switch (node)
        {
            case GenApi1.SwissKnifeType swissKnifeType:
                foreach (var variable in swissKnifeType.PVariable)
                    dst.Add(ResolveReference(node, "pVariable", variable.Value));
                break;
            case GenApi2.SwissKnifeType swissKnifeType:
                foreach (var variable in swissKnifeType.PVariable)
                    dst.Add(ResolveReference(node, "pVariable", variable.Value));
                break;
            case GenApi2.IntSwissKnifeType intSwissKnifeType:
                foreach (var variable in intSwissKnifeType.PVariable)
                    dst.Add(ResolveReference(node, "pVariable", variable.Value));
                break;
            case GenApi1.IntConverterType intConverterType:
                if (intConverterType.PValue is not null)
                    dst.Add(ResolveReference(node, "pValue", intConverterType.PValue));
                foreach (var variable in intConverterType.PVariable)
                    dst.Add(ResolveReference(node, "pVariable", variable.Value));
                break;
            case GenApi1.ConverterType converterType:
                if (converterType.PValue is not null)
                    dst.Add(ResolveReference(node, "pValue", converterType.PValue));
                foreach (var variable in converterType.PVariable)
                    dst.Add(ResolveReference(node, "pVariable", variable.Value));
                break;
            case GenApi2.IntConverterType intConverterType:
                if (intConverterType.PValue is not null)
                    dst.Add(ResolveReference(node, "pValue", intConverterType.PValue));
                foreach (var variable in intConverterType.PVariable)
                    dst.Add(ResolveReference(node, "pVariable", variable.Value));
                break;
            case GenApi2.ConverterType converterType:
                if (converterType.PValue is not null)
                    dst.Add(ResolveReference(node, "pValue", converterType.PValue));
                foreach (var variable in converterType.PVariable)
                    dst.Add(ResolveReference(node, "pVariable", variable.Value));
                break;
            case GenApi.IValueType valueType when valueType.PValue is { } pValue:
                dst.Add(ResolveReference(node, "pValue", pValue));
                break;
        }
    }

    private void AppendStateDependencies(GenApi.INodeAttributeTemplate node, List<GenApi.INodeAttributeTemplate> dst)
    {
        if (node is GenApi.INodeElementTemplate nodeElement)
        {
            if (!string.IsNullOrEmpty(nodeElement.PIsAvailable))
                dst.Add(ResolveReference(node, "pIsAvailable", nodeElement.PIsAvailable));
            if (!string.IsNullOrEmpty(nodeElement.PIsImplemented))
                dst.Add(ResolveReference(node, "pIsImplemented", nodeElement.PIsImplemented));
            if (!string.IsNullOrEmpty(nodeElement.PIsLocked))
                dst.Add(ResolveReference(node, "pIsLocked", nodeElement.PIsLocked));
        }

        // pBlockPolling is taken from GenApi2.INodeElementTemplate2 or, for nodes not matching it,
        // from the GenApi2 register types; every other node yields null and adds nothing.
        string? pBlockPolling = node switch
        {
            GenApi2.INodeElementTemplate2 nodeElement2 => nodeElement2.PBlockPolling,
            GenApi2.IntRegType intReg => intReg.PBlockPolling,
            GenApi2.FloatRegType floatReg => floatReg.PBlockPolling,
            GenApi2.StringRegType stringReg => stringReg.PBlockPolling,
            GenApi2.RegisterType registerType => registerType.PBlockPolling,
            _ => null
        };
        if (!string.IsNullOrEmpty(pBlockPolling))
            dst.Add(ResolveReference(node, nameof(pBlockPolling), pBlockPolling));
    }

    private void AppendRegisterDependencies(GenApi.INodeAttributeTemplate node, List<GenApi.INodeAttributeTemplate> dst)
    {
        // Each pAddress entry is a separate reference, so a register with two address pointers
        // gets two dependency edges.
        if (node is GenApi.IRegisterElementTemplate registerTemplate)
        {
            foreach (var address in registerTemplate.PAddress)
                dst.Add(ResolveReference(node, "pAddress", address));
            if (!string.IsNullOrEmpty(registerTemplate.PLength))
                dst.Add(ResolveReference(node, "pLength", registerTemplate.PLength));
        }

        // Runs for every node, not only register templates; the switch in AppendPIndexDependencies
        // filters by concrete type.
        AppendPIndexDependencies(node, dst);
    }

    private void AppendPIndexDependencies(GenApi.INodeAttributeTemplate node, List<GenApi.INodeAttributeTemplate> dst)
    {
        // GenApi1 and GenApi2 register types hold pIndex as different list types, so each family
        // goes to its own collector.
        switch (node)
        {
            case GenApi1.IntRegType intReg:
                AppendPIndex1(node, intReg.PIndex, dst);
                break;
            case GenApi2.IntRegType intReg:
                AppendPIndex2(node, intReg.PIndex, dst);
                break;
            case GenApi1.MaskedIntRegType maskedIntReg:
                AppendPIndex1(node, maskedIntReg.PIndex, dst);
                break;
            case GenApi2.MaskedIntRegType maskedIntReg:
                AppendPIndex2(node, maskedIntReg.PIndex, dst);
                break;
            case GenApi1.FloatRegType floatReg:
                AppendPIndex1(node, floatReg.PIndex, dst);
                break;
            case GenApi2.FloatRegType floatReg:
                AppendPIndex2(node, floatReg.PIndex, dst);
                break;
            case GenApi1.StringRegType stringReg:
                AppendPIndex1(node, stringReg.PIndex, dst);
                break;
            case GenApi2.StringRegType stringReg:
                AppendPIndex2(node, stringReg.PIndex, dst);
                break;
            case GenApi1.RegisterType registerType:
                AppendPIndex1(node, registerType.PIndex, dst);
                break;
            case GenApi2.RegisterType registerType:
                AppendPIndex2(node, registerType.PIndex, dst);
                break;
        }
    }

    private void AppendPIndex1(GenApi.INodeAttributeTemplate source, List<GenApi1.RegisterElementTemplatePIndex>? entries, List<GenApi.INodeAttributeTemplate> dst)
    {
        if (entries is null)
            return;
        foreach (var index in entries)
        {
            // Entries with an empty Value are skipped rather than resolved.
            if (!string.IsNullOrEmpty(index.Value))
                dst.Add(ResolveReference(source, "pIndex", index.Value));
        }
    }

    private void AppendPIndex2(GenApi.INodeAttributeTemplate source, List<GenApi2.PIndexType>? entries, List<GenApi.INodeAttributeTemplate> dst)
    {
        if (entries is null)
            return;
        foreach (var index in entries)
        {
            if (!string.IsNullOrEmpty(index.Value))
                dst.Add(ResolveReference(source, "pIndex", index.Value));
            // The offset is checked independently, so an entry with an empty Value still
            // contributes its pOffset, reported as "pIndex.pOffset" in errors.
            if (!string.IsNullOrEmpty(index.POffset))
                dst.Add(ResolveReference(source, "pIndex.pOffset", index.POffset));
        }
    }

    private void AppendBoundsDependencies(GenApi.INodeAttributeTemplate node, List<GenApi.INodeAttributeTemplate> dst)
    {
        // Integer nodes check pMin, pMax and pInc and add pValueDefault only for
        // GenApi2.IntegerType; float nodes add pInc and pValueDefault only for GenApi2.FloatType.
        switch (node)
        {
            case GenApi.IIntegerType integer:
                if (!string.IsNullOrEmpty(integer.PMin))
                    dst.Add(ResolveReference(node, "pMin", integer.PMin));
                if (!string.IsNullOrEmpty(integer.PMax))
                    dst.Add(ResolveReference(node, "pMax", integer.PMax));
                if (!string.IsNullOrEmpty(integer.PInc))
                    dst.Add(ResolveReference(node, "pInc", integer.PInc));
                if (node is GenApi2.IntegerType valueDefaultInt && !string.IsNullOrEmpty(valueDefaultInt.PValueDefault))
                    dst.Add(ResolveReference(node, "pValueDefault", valueDefaultInt.PValueDefault));
                break;
            case GenApi.IFloatType floatType:
                if (!string.IsNullOrEmpty(floatType.PMin))
                    dst.Add(ResolveReference(node, "pMin", floatType.PMin));
                if (!string.IsNullOrEmpty(floatType.PMax))
                    dst.Add(ResolveReference(node, "pMax", floatType.PMax));
                if (node is GenApi2.FloatType float2Type)
                {
                    if (!string.IsNullOrEmpty(float2Type.PInc))
                        dst.Add(ResolveReference(node, "pInc", float2Type.PInc));
                    if (!string.IsNullOrEmpty(float2Type.PValueDefault))
                        dst.Add(ResolveReference(node, "pValueDefault", float2Type.PValueDefault));
                }
                break;
        }
    }

    private void AppendCommandDependencies(GenApi.INodeAttributeTemplate node, List<GenApi.INodeAttributeTemplate> dst)
    {
        // Either command type supplies the pointer; other nodes yield null and add nothing.
        string? commandValue = node switch
        {
            GenApi1.CommandType c => c.PCommandValue,
            GenApi2.CommandType c => c.PCommandValue,
            _ => null
        };
        if (!string.IsNullOrEmpty(commandValue))
            dst.Add(ResolveReference(node, "pCommandValue", commandValue));
    }

    private void AppendSelected(GenApi.INodeAttributeTemplate node, List<GenApi.INodeAttributeTemplate> dst)
    {
        // Only these types can list pSelected, and the names found are nodes this node selects,
        // which the caller turns into outgoing edges.
        List<string>? selected = node switch
        {
            GenApi.IEnumerationType enumeration => enumeration.PSelected,
            GenApi.IStructEntryType structEntry => structEntry.PSelected,
            GenApi1.IntegerType integer => integer.PSelected,
            GenApi2.IntegerType integer2 => integer2.PSelected,
            GenApi1.IntRegType intReg => intReg.PSelected,
            GenApi2.IntRegType intReg2 => intReg2.PSelected,
            GenApi1.MaskedIntRegType maskedIntReg => maskedIntReg.PSelected,
            GenApi2.MaskedIntRegType maskedIntReg2 => maskedIntReg2.PSelected,
            GenApi2.BooleanType boolean => boolean.PSelected,
            _ => null
        };

        if (selected is null) return;
        
        foreach (var sel in selected)
            dst.Add(ResolveReference(node, "pSelected", sel));
    }

    /// <summary>
    /// Every reference name passes through this lookup. A missing target throws with source,
    /// reference kind and target, for example "GenICam reference not found: Gain.pMax -&gt;
    /// GainMax" when Gain's pMax names an absent node, and since this runs in the constructor, one
    /// dangling reference stops the cache from being created.
    /// </summary>
    private GenApi.INodeAttributeTemplate ResolveReference(GenApi.INodeAttributeTemplate source, string referenceName, string targetName)
    {
        var target = _genApiDescription.TryGet<GenApi.INodeAttributeTemplate>(targetName);
        if (target is null)
            throw new InvalidOperationException($"GenICam reference not found: {source.Name}.{referenceName} -> {targetName}");
        return target;
    }
    
    private void AppendInvalidators(GenApi.INodeAttributeTemplate node, List<GenApi.INodeAttributeTemplate> dst)
    {
        // Nodes that do not implement INodeInvalidators contribute no invalidator edges.
        if (node is not GenApi.INodeInvalidators invalidatorsNode)
            return;
        
        foreach (var invalidator in invalidatorsNode.PInvalidator)
            dst.Add(ResolveReference(node, "pInvalidator", invalidator));
    }
}
