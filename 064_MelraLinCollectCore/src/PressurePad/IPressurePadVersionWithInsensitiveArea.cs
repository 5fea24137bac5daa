/*
 * Describes a pad whose sensitive columns span a start-to-end range within its total column count.
 */
namespace MelraLin.Collect.Core.PressurePad;

public interface IPressurePadVersionWithInsensitiveArea
{
    (int start, int end) SensitiveAreaColumns { get; }
    int TotalColumns { get; }
}
