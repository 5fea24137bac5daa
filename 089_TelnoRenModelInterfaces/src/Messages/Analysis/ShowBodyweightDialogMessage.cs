/*
 * Declares a record with no data, so only its type carries meaning to whoever receives it.
 */
namespace TelnoRen.Model.Interfaces.Messages.Analysis;

public sealed record ShowBodyweightDialogMessage()
{
}
