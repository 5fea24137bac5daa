/*
 * Identifies a TorbetroVirtual force plate by its identifier string and carries the force plate
 * version object given at construction, exposed read-only.
 */
using System.Diagnostics;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using TelnoRen.Collect.HardwareVersions;

namespace TelnoRen.Model.Collect;

// ReSharper disable once InconsistentNaming
[DebuggerDisplay("{Type} {Identifier}")]
[Serializable]
internal sealed class ForcePlateIdentifierTorbetroVirtual(string identifier, IForcePlateVersion forcePlateVersion)
    : ForcePlateIdentifier(identifier, ForcePlateDeviceType.TorbetroVirtual)
{
    public IForcePlateVersion ForcePlateVersion { get; } = forcePlateVersion;
}
