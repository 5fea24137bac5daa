/*
 * Builds the node index for a GenApi2 RegisterDescription by feeding each node list, first at the
 * root and then inside the collected groups, to the base class's Add in a fixed order. Nodes
 * therefore lists floats first and smart features last, with struct entries after them. StructReg
 * elements are not registered themselves: only their entries become nodes, and each StructReg is
 * kept with its entries as a mapping. A missing name, or a name used twice across any lists, makes
 * the constructor throw.
 */
using System.Linq;
using MelraLin.Video.GenICam.GenApi;


namespace MelraLin.Video.GenICam;


public sealed class GenApi2Description : GenApiDescriptionBase
{
    public override GenApi.IRegisterDescription Description { get; }

    public GenApi2Description(GenApi2.RegisterDescription desc)
    {
        Description = desc ?? throw new ArgumentNullException(nameof(desc));

        // Materialized once so every WithGroups call below reuses the same group array instead of
        // re-running Traverse for each node kind.
        var groups = desc.Group
            .Traverse(v => v.Group)
            .ToArray();

        Add(WithGroups(desc.Float, v => v.Float));
        Add(WithGroups(desc.Boolean, v => v.Boolean));
        Add(WithGroups(desc.Integer, v => v.Integer));
        Add(WithGroups(desc.IntConverter, v => v.IntConverter));
        Add(WithGroups(desc.IntReg, v => v.IntReg));
        Add(WithGroups(desc.MaskedIntReg, v => v.MaskedIntReg));
        Add(WithGroups(desc.SwissKnife, v => v.SwissKnife));
        Add(WithGroups(desc.IntSwissKnife, v => v.IntSwissKnife));
        Add(WithGroups(desc.Enumeration, v => v.Enumeration));
        Add(WithGroups(desc.Converter, v => v.Converter));
        Add(WithGroups(desc.Command, v => v.Command));
        Add(WithGroups(desc.Register, v => v.Register));
        Add(WithGroups(desc.FloatReg, v => v.FloatReg));
        Add(WithGroups(desc.StringReg, v => v.StringReg));
        Add(WithGroups(desc.Node, v => v.Node));
        Add(WithGroups(desc.Category, v => v.Category));
        Add(WithGroups(desc.String, v => v.String));
        Add(WithGroups(desc.Port, v => v.Port));
        Add(WithGroups(desc.TextDesc, v => v.TextDesc));
        Add(WithGroups(desc.IntKey, v => v.IntKey));
        Add(WithGroups(desc.AdvFeatureLock, v => v.AdvFeatureLock));
        Add(WithGroups(desc.SmartFeature, v => v.SmartFeature));
        // ToArray lets the StructRegs be enumerated twice, for their entries and for the mappings,
        // without re-evaluating the concatenation.
        var structs = WithGroups(desc.StructReg, v => v.StructReg).ToArray();
        Add(structs.SelectMany(v => v.StructEntry));
        foreach (var s in structs)
        {
            AddStructRegMapping(new GenApi.StructRegMapping(s, s.StructEntry.ToArray()));
        }




        IEnumerable<T> WithGroups<T>(IEnumerable<T> root, Func<GenApi2.GroupType, IEnumerable<T>> nested)
            => root.Concat(groups.SelectMany(nested));


    }
}
