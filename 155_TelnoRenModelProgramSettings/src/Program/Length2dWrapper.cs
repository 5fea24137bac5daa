/*
 * Wraps a Length2d so it can be stored as one "X;Y" text in meters, both through ISerializable and
 * through XmlSerializer. Both paths share the private ToString and TryParseString, and the
 * implicit conversions let callers treat the wrapper as a plain Length2d.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;

using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace TelnoRen.Model.ProgramSettings.Program {
    [Serializable]
    public readonly struct Length2dWrapper : ISerializable, IXmlSerializable, IEquatable<Length2d> {
        public Length2d Value { get; }

        public Length2dWrapper(Length2d value) {
            Value = value;
        }

        #region Serialization

        /// <summary>
        /// If the stored text is missing or unparsable, Value becomes default Length2d rather than
        /// throwing.
        /// </summary>
        private Length2dWrapper(SerializationInfo info, StreamingContext context) {
            TryParseString(info.GetString("Value"), out Length2d value);
            Value = value;
        }

        /// <summary>
        /// Invariant culture keeps "." as the decimal separator: X = 1.5 m and Y = 0.25 m give
        /// "1.5;0.25".
        /// </summary>
        private static string ToString(Length2d v) {
            return string.Format(CultureInfo.InvariantCulture, "{0};{1}", v.X.Meters, v.Y.Meters);
        }

        /// <summary>
        /// Requires exactly two ';'-separated parts; "1.5;0.25" gives new Length2d(1.5, 0.25),
        /// while "1.5" or "1;2;3" return false with default.
        /// </summary>
        private static bool TryParseString(string value, out Length2d v) {
            if (string.IsNullOrWhiteSpace(value)) {
                v = default;
                return false;
            }
            var strings = value.Split(';'); ;
            if (strings.Length != 2) {
                v = default;
                return false;
            }
            var style = NumberStyles.Number;
            var invariantInfo = CultureInfo.InvariantCulture;
            if (double.TryParse(strings[0], style, invariantInfo, out var x) &&
                double.TryParse(strings[1], style, invariantInfo, out var y)) {
                v = new Length2d(x, y);
                return true;
            } else {
                v = default;
                return false;
            }
        }

        public XmlSchema GetSchema() {
            return null;
        }
        /// <summary>
        /// The struct is readonly, so the parsed value is written through a pointer to this; if
        /// parsing fails the current value is kept.
        /// </summary>
        public unsafe void ReadXml(XmlReader reader) {
            reader.MoveToContent();
            var str = reader.ReadElementContentAsString();
            if (TryParseString(str, out var value)) {
                fixed (Length2dWrapper* @this = &this) {
                    *@this = new Length2dWrapper(value);
                }
            }
        }
        /// <summary>
        /// Writes only the text content; XmlSerializer writes the surrounding element.
        /// </summary>
        public void WriteXml(XmlWriter writer) {
            writer.WriteString(ToString(Value));
        }

        public bool Equals(Length2d other) => Value.Equals(other);

        public override string ToString() => Value.ToString();

        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue(nameof(Value), ToString(Value));
        }

        public static implicit operator Length2d(Length2dWrapper v) => v.Value;
        public static implicit operator Length2dWrapper(Length2d v) => new Length2dWrapper(v);


        #endregion
    }
}
