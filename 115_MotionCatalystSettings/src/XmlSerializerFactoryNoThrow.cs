using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MotionCatalyst.Settings
{
	/// <summary>
	/// Caches one serializer per type, because serializers built by FromTypes are not reused by the
	/// runtime and would otherwise be rebuilt on every call.
	/// </summary>
	public static class XmlSerializerFactoryNoThrow
	{
		private static readonly Dictionary<Type, XmlSerializer> _cache = new();

		private static readonly object SyncRootCache = new ();

		/// <summary>
		///   Creates an <see cref="XmlSerializer" /> instance for the specified <see cref="Type" />. Does not throw
		///   exceptions for types defining XML attribute <see cref="XmlAttributeOverrides" />
		/// </summary>
		/// <param name="type">The type under serialization or deserialization.</param>
		/// <returns>The <see cref="XmlSerializer" /> used to serialize or deserialize <paramref name="type" />.</returns>
		public static XmlSerializer Create(Type type)
		{
			XmlSerializer serializer;
			lock (SyncRootCache)
			{
				if (_cache.TryGetValue(type, out serializer))
				{
					return serializer;
				}
			}

			// Construction happens outside the cache lock so building one type does not block
			// lookups for others. Two threads may still build the same type, and the last one
			// stored wins.
			lock (type)
			{
				serializer = XmlSerializer.FromTypes(new[] { type })[0];
			}

			lock (SyncRootCache)
			{
				_cache[type] = serializer;
				return serializer;
			}
		}
	}
}
