/*
 * Import failure carrying a source path and a user-facing text. The three-argument form appends
 * "\n---\n" and the inner error's message to Message, while HumanizedExplanation keeps only the
 * original text. The one-argument form leaves both properties null.
 */
namespace TelnoRen.Model.Persistence.Export;

public sealed class TakeImportException : Exception
{
	public string HumanizedExplanation { get; }

	public string Path { get; }

	public TakeImportException(string message)
		: base(message)
	{
	}

	public TakeImportException(string message, string path)
		: base(message)
	{
		Path = path;
		HumanizedExplanation = message;
	}

	public TakeImportException(string message, string path, Exception innerException)
		: base(message + "\n---\n" + innerException.Message, innerException)
	{
		Path = path;
		HumanizedExplanation = message;
	}
}
