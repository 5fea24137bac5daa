using System;
using System.IO;

internal sealed class TypedStreamHolder : StreamHolder
{
	internal TypedStreamHolder(Stream stream) : base(stream)
	{
	}

	private Type valueType;

	private int[] lengths;
}
