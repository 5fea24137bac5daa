/*
 * Internal sealed exception that takes only a message.
 */
namespace TelnoRen.Model.Persistence.Export;

internal sealed class TakeImporterException : Exception
{
	public TakeImporterException(string message)
		: base(message)
	{
	}
}
