/*
 * Wraps a UnitsNet Angle so that XmlSerializer and binary serialization can both store it, always
 * in degrees. XML holds the degrees as invariant-culture element text, and binary serialization
 * stores a "Degrees" entry. The implicit conversions let settings expose the wrapper while callers
 * work with plain Angle values.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using JetBrains.Annotations;
using UnitsNet;

namespace TelnoRen.Model.ProgramSettings.Program
{
   [Serializable]
   public readonly struct AngleWrapper : IXmlSerializable, ISerializable, IEquatable<Angle>
   {
      public Angle Value { get; }

      public AngleWrapper(Angle value) { Value = value; }

      /// <summary>
      /// Called by binary deserialization to read back the "Degrees" entry that GetObjectData
      /// writes.
      /// </summary>
      private AngleWrapper(SerializationInfo info, StreamingContext context)
      {
         Value = Angle.FromDegrees(info.GetDouble("Degrees"));
      }

      #region Implementation of IXmlSerializable

      [CanBeNull]
      public XmlSchema GetSchema()
      {
         return null;
      }

      public unsafe void ReadXml(XmlReader reader)
      {
         reader.MoveToContent();

         // Invariant culture means "12.5" parses the same under any locale. Text that does not
         // parse leaves the value unchanged.
         if (double.TryParse(reader.ReadElementContentAsString(), NumberStyles.Number, CultureInfo.InvariantCulture, out double result))
         {
            // Value has no setter on this readonly struct, so the whole instance is overwritten
            // through a pointer to itself.
            fixed (AngleWrapper* self = &this)
            {
               *self = new AngleWrapper(Angle.FromDegrees(result));
            }
         }
      }


      public void WriteXml(XmlWriter writer)
      {
         // Writes only text content and no element of its own, which matches
         // ReadElementContentAsString in ReadXml.
         writer.WriteString(Value.Degrees.ToString(CultureInfo.InvariantCulture));
      }

      public bool Equals(Angle other) => Value.Equals(other);

      public override string ToString()
      {
         return Value.ToString();
      }

      #endregion

      public void GetObjectData(SerializationInfo info, StreamingContext context) => info.AddValue("Degrees", Value.Degrees);

      #region Implicit Operator Cast

      public static implicit operator Angle(AngleWrapper v) => v.Value;
      public static implicit operator AngleWrapper(Angle v) => new AngleWrapper(v);

      #endregion
   }
}
