/*
 * Builds a GenApi description from a GenApi1 register description. It gathers every node kind from
 * the top level and from the groups reached by Traverse, then passes each batch to Add. StructReg
 * elements contribute their StructEntry children as nodes and are also recorded with those entries
 * through AddStructRegMapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Video.GenICam.GenApi;

namespace MelraLin.Video.GenICam;

/// <inheritdoc cref="GenApiDescriptionBase"/>
public sealed class GenApi1Description : GenApiDescriptionBase
{
    public GenApi1Description(GenApi1.RegisterDescription desc)
    {
        Description = desc ?? throw new ArgumentNullException(nameof(desc));

        // The groups are materialized once with ToArray so each WithNested call reuses them
        // instead of repeating the traversal for every node kind.
        var groups = desc.Group.Traverse(v => v.Group).ToArray();

        Add(WithNested(desc.Float, v => v.Float));
        Add(WithNested(desc.Boolean, v => v.Boolean));
        Add(WithNested(desc.Integer, v => v.Integer));
        Add(WithNested(desc.IntConverter, v => v.IntConverter));
        Add(WithNested(desc.IntReg, v => v.IntReg));
        Add(WithNested(desc.MaskedIntReg, v => v.MaskedIntReg));
        Add(WithNested(desc.SwissKnife, v => v.SwissKnife));
        Add(WithNested(desc.IntSwissKnife, v => v.IntSwissKnife));
        Add(WithNested(desc.Enumeration, v => v.Enumeration));
        Add(WithNested(desc.Converter, v => v.Converter));
        Add(WithNested(desc.Command, v => v.Command));
        Add(WithNested(desc.Register, v => v.Register));
        Add(WithNested(desc.FloatReg, v => v.FloatReg));
        Add(WithNested(desc.StringReg, v => v.StringReg));
        Add(WithNested(desc.Node, v => v.Node));
        Add(WithNested(desc.Category, v => v.Category));
        Add(WithNested(desc.Port, v => v.Port));
        Add(WithNested(desc.TextDesc, v => v.TextDesc));
        Add(WithNested(desc.IntKey, v => v.IntKey));
        Add(WithNested(desc.AdvFeatureLock, v => v.AdvFeatureLock));
        Add(WithNested(desc.SmartFeature, v => v.SmartFeature));
        // The StructRegs are kept in an array because they are used twice: once to add their
        // entries and once to register each StructReg paired with a copy of its entries.
        var structRegs = WithNested(desc.StructReg, v => v.StructReg).ToArray();
        Add(structRegs.SelectMany(v => v.StructEntry));
        foreach (var structRegType in structRegs)
        {
            AddStructRegMapping(new(structRegType, structRegType.StructEntry.ToArray()));
        }

        // Yields the top-level items first, then the same kind from each collected group in
        // traversal order.
        IEnumerable<T> WithNested<T>(IEnumerable<T> root, Func<GenApi1.GroupType, IEnumerable<T>> nested)
        {
            return root.Concat(groups.SelectMany(nested));
        }
    }

    public override MelraLin.Video.GenICam.GenApi.IRegisterDescription Description { get; }
}
