/*
 * Pairs one struct register with the read-only list of its entries.
 */
namespace MelraLin.Video.GenICam.GenApi;

using System.Collections.Generic;

public sealed record StructRegMapping(IStructRegType StructReg, IReadOnlyList<IStructEntryType> Entries);
