/*
 * Holds the named values an object writes during custom serialization and reads back when it is
 * rebuilt. AddValue puts each value into a string-keyed dictionary, and the typed getters fetch it
 * and unbox it. Writers and readers must use the same key strings and the same stored types,
 * because every getter is a direct cast. ContainsName lets a reader check for values that may be
 * absent, and ValueEnumerator walks all stored pairs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ZalreTro
{
    public class MxSerializationInfo
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        Dictionary<string, object> innerDict;

        /// <summary>
        /// Internal, so only code in this assembly creates instances to hand to GetObjectData or to
        /// serialization constructors.
        /// </summary>
        internal MxSerializationInfo()
        {
            innerDict = new Dictionary<string, object>();
        }

        public void AddValue(string name, object value)
        {
            // Dictionary.Add throws ArgumentException when the name was already added, so each key
            // can be written only once per info object.
            innerDict.Add(name, value);
        }

        public bool GetBoolean(string name)
        {
            // Each getter unboxes with an exact cast, so an int read with GetInt64 throws
            // InvalidCastException, and an unknown name throws KeyNotFoundException.
            return (bool)innerDict[name];
        }

        public byte GetByte(string name)
        {
            return (byte)innerDict[name];
        }

        public char GetChar(string name)
        {
            return (char)innerDict[name];
        }

        public DateTime GetDateTime(string name)
        {
            return (DateTime)innerDict[name];
        }

        public decimal GetDecimal(string name)
        {
            return (decimal)innerDict[name];
        }

        public double GetDouble(string name)
        {
            return (double)innerDict[name];
        }

        /// <summary>
        /// Wraps the dictionary enumerator; values come back in the order they were added.
        /// </summary>
        internal ValueEnumerator GetEnumerator()
        {
            return new ValueEnumerator(innerDict.GetEnumerator());
        }

        public short GetInt16(string name)
        {
            return (short)innerDict[name];
        }

        public int GetInt32(string name)
        {
            return (int)innerDict[name];
        }

        public long GetInt64(string name)
        {
            return (long)innerDict[name];
        }

        public sbyte GetSByte(string name)
        {
            return (sbyte)innerDict[name];
        }

        public float GetSingle(string name)
        {
            return (float)innerDict[name];
        }

        public string GetString(string name)
        {
            return (string)innerDict[name];
        }

        public ushort GetUInt16(string name)
        {
            return (ushort)innerDict[name];
        }

        public uint GetUInt32(string name)
        {
            return (uint)innerDict[name];
        }

        public ulong GetUInt64(string name)
        {
            return (ulong)innerDict[name];
        }

        public object GetValue(string name)
        {
            return innerDict[name];
        }

        public bool ContainsName(string name)
        {
            return innerDict.ContainsKey(name);
        }

        /// <summary>
        /// A struct that wraps the dictionary's struct enumerator, so copying it copies the
        /// position. A caller must call MoveNext and GetCurrent on one variable, and GetCurrent is
        /// only meaningful after MoveNext has returned true.
        /// </summary>
        internal struct ValueEnumerator
        {
            private Dictionary<string, object>.Enumerator enumerator;

            internal ValueEnumerator(Dictionary<string, object>.Enumerator enumerator)
            {
                this.enumerator = enumerator;
            }

            internal bool MoveNext()
            {
                return enumerator.MoveNext();
            }

            internal KeyValuePair<string, object> GetCurrent()
            {
                return enumerator.Current;
            }
        }
    }
}
