using System.IO;

/// <summary>
/// Keeps the stream for derived value stores.
/// </summary>
internal class StreamHolder : IValueStore
{
	internal StreamHolder(Stream stream)
	{
		this.BaseStream = stream;
	}

	protected Stream BaseStream;
}
