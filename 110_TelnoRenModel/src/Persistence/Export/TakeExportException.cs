/*
 * Serializable exception with the usual constructors: none, a message, or a message plus an inner
 * exception.
 */
namespace TelnoRen.Model.Persistence.Export;

[Serializable]
public class TakeExportException : Exception
{
	public TakeExportException()
	{
	}

	public TakeExportException(string message)
		: base(message)
	{
	}

	public TakeExportException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}
