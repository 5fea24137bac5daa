/*
 * Wraps a UnitsNet Angle so that both binary serialization and XmlSerializer store it as a plain
 * number of degrees. The implicit conversions let callers pass the wrapper and Angle in place of
 * each other.
 */
#nullable enable
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnitsNet;

namespace MotionCatalyst.Settings.Program
{
	[Serializable]
	public readonly struct AngleWrapper : ISerializable, IXmlSerializable, IEquatable<Angle>
	{
		public Angle Value { get; }

		public AngleWrapper(Angle value)
		{
			Value = value;
		}

		/// <summary>
		/// Binary deserialization calls this constructor, and it reads the "Degrees" entry that
		/// GetObjectData writes, so the two key names must stay the same.
		/// </summary>
		private AngleWrapper(SerializationInfo info, StreamingContext context)
		{
			Value = Angle.FromDegrees(info.GetDouble("Degrees"));
		}

		public XmlSchema? GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			reader.MoveToContent();
			// If the text does not parse as an invariant-culture number, the element is still
			// consumed but the current value is kept.
			if (double.TryParse(reader.ReadElementContentAsString(), NumberStyles.Number, CultureInfo.InvariantCulture, out var s))
			{
				// Value has no setter and the struct is readonly, so the whole instance is
				// replaced in place through a reference to it.
				Unsafe.AsRef(in this) = new AngleWrapper(Angle.FromDegrees(s));
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteString(Value.Degrees.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Uses a tolerance of zero, so the two angles must be exactly equal.
		/// </summary>
		public bool Equals(Angle other) => Value.Equals(other, Angle.Zero);

		public override string ToString() => Value.ToString();

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Degrees", Value.Degrees);
		}

		public static implicit operator Angle(AngleWrapper v) => v.Value;

		public static implicit operator AngleWrapper(Angle v) => new(v);
	}
}
