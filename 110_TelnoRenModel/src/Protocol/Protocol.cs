/*
 * Holds one protocol's analysis, entry types, plate layout and protocol kind, checking the kind
 * when it is built and the entry types when Validate is called. The constructor throws
 * ArgumentException for the all-protocols value, for None, and for any value that combines flags
 * or is not defined in the enum. An instance that is built therefore carries one specific kind.
 */
using System.Text;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Analysis;

namespace TelnoRen.Model.Protocol;

public sealed class Protocol : IValidate
{
    /// <summary>
    /// Each rejection happens before any property is assigned, so a failed call leaves no partly
    /// built instance.
    /// </summary>
    public Protocol(ProtocolAnalysis analysis, AnalysisEntryTypes analysisEntryTypes, PlateLayout layout,
                    Protocols protocols)
    {
        if (protocols.HasFlag(Protocols.AllProtocols))
        {
            throw new ArgumentException(
                $"Cannot create a protocol for {Protocols.AllProtocols}. Use one of the specific protocols, like {Protocols.Driver}",
                nameof(protocols));
        }

        if (protocols.HasFlag(Protocols.None))
        {
            throw new ArgumentException(
                $"Cannot create a protocol for {Protocols.None}. Use one of the specific protocols, like {Protocols.Driver}",
                nameof(protocols));
        }

        // This check catches values that combine several flags or fall outside the enum. The
        // message reports how many flags were found and names each one.
        if (!EnumUtils.IsValueDefinedAndNonComposite(protocols))
        {
            StringBuilder flagList = new StringBuilder();

            foreach (Protocols flag in protocols.GetFlags())
            {
                flagList.Append($"Flag: {flag}");
            }

            throw new ArgumentException(
                $"Cannot send in multiple Protocols, must only be 1. Here we got {protocols.GetFlags().Count}: {flagList}. Or the enum value is not defined.",
                nameof(protocols));
        }

        Analysis          = analysis;
        Layout            = layout;
        ProtocolType      = protocols;
        AnalysisEntryTypes = analysisEntryTypes;
    }

    public ProtocolAnalysis Analysis { get; }

    public AnalysisEntryTypes AnalysisEntryTypes { get; }

    public PlateLayout Layout { get; }

    public Protocols ProtocolType { get; }

    /// <summary>
    /// Gathers problems into one message and throws ValidationException only if at least one was
    /// found. The only problem checked is an empty AnalysisEntryTypes.All list.
    /// </summary>
    public void Validate()
    {
        StringBuilder sb = new StringBuilder();

        if (AnalysisEntryTypes.All.Count == 0)
        {
            sb.AppendLine($"There are no Databoxes defined for this protocol: {ProtocolType}");
        }

        if (sb.ToString().Length > 0)
        {
            throw new ValidationException(sb.ToString());
        }
    }
}
