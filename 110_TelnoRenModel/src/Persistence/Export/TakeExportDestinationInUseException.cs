/*
 * IO exception for an existing file that could not be replaced; it wraps the cause and repeats its
 * message.
 */
namespace TelnoRen.Model.Persistence.Export;

public sealed class TakeExportDestinationInUseException : IOException
{
	public TakeExportDestinationInUseException(string path, Exception innerException)
		: base($"The existing file '{path}' could not be replaced: {innerException.Message}", innerException)
	{
	}
}
