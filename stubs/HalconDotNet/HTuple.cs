// Stand-in for HalconDotNet (MVTec HALCON .NET, device SDK, not served): the tuple of control
// values that HALCON operators take and return. A plain value container that does the real work:
// it holds the values, reports their kind and converts them as the callers read them.
using System;
using System.Globalization;
using System.Linq;

namespace HalconDotNet
{
    /// <summary>
    /// The kind of values a tuple holds: none, only one kind, or several kinds.
    /// </summary>
    public enum HTupleType
    {
        EMPTY,
        INTEGER,
        LONG,
        DOUBLE,
        STRING,
        MIXED
    }

    public class HTuple
    {
        private object[] _values;

        public HTuple()
        {
            _values = [];
        }

        public HTuple(int value) : this(new object[] { value }) { }
        public HTuple(long value) : this(new object[] { value }) { }
        public HTuple(double value) : this(new object[] { value }) { }
        public HTuple(string value) : this(new object[] { value }) { }
        public HTuple(IntPtr value) : this(new object[] { (long)value }) { }
        public HTuple(int[] values) : this(values.Cast<object>().ToArray()) { }
        public HTuple(long[] values) : this(values.Cast<object>().ToArray()) { }
        public HTuple(double[] values) : this(values.Cast<object>().ToArray()) { }
        public HTuple(string[] values) : this(values.Cast<object>().ToArray()) { }

        /// <summary>
        /// Holds the given int, long, double or string values (a null array gives an empty tuple).
        /// </summary>
        public HTuple(object[] values)
        {
            _values = (values ?? []).ToArray();
            foreach (var v in _values)
            {
                if (v is not (int or long or double or string))
                    throw new ArgumentException($"A tuple holds int, long, double or string values, not {v?.GetType().Name ?? "null"}", nameof(values));
            }
        }

        /// <summary>
        /// One int, long, double or string value.
        /// </summary>
        public HTuple(object value) : this(new[] { value }) { }

        /// <summary>
        /// Joins the values of the given tuples.
        /// </summary>
        public HTuple(params HTuple[] tuples)
        {
            _values = tuples.SelectMany(t => t._values).ToArray();
        }

        public int Length => _values.Length;

        /// <summary>
        /// Adds the values of the given tuple at the end.
        /// </summary>
        public void Append(HTuple tuple) => _values = _values.Concat(tuple._values).ToArray();

        public HTupleType Type
        {
            get
            {
                if (_values.Length == 0)
                    return HTupleType.EMPTY;
                var kinds = _values.Select(KindOf).Distinct().ToList();
                return kinds.Count == 1 ? kinds[0] : HTupleType.MIXED;
            }
        }

        private static HTupleType KindOf(object v) => v switch
        {
            int => HTupleType.INTEGER,
            long => HTupleType.LONG,
            double => HTupleType.DOUBLE,
            _ => HTupleType.STRING
        };

        private object First => _values.Length > 0 ? _values[0] : throw new InvalidOperationException("The tuple is empty");

        /// <summary>
        /// The first value as int; a string or a fractional double throws.
        /// </summary>
        public int I => ToInt(First);

        public long L => ToLong(First);

        public double D => ToDouble(First);

        public string S => First as string ?? throw new InvalidCastException("The tuple value is not a string");

        /// <summary>
        /// The first value; setting it makes the tuple that single value (int, long, double or string).
        /// </summary>
        public object O
        {
            get => First;
            set
            {
                if (value is not (int or long or double or string))
                    throw new ArgumentException($"A tuple holds int, long, double or string values, not {value?.GetType().Name ?? "null"}", nameof(value));
                _values = [value];
            }
        }

        public int[] IArr => _values.Select(ToInt).ToArray();

        public long[] LArr => _values.Select(ToLong).ToArray();

        public double[] DArr => _values.Select(ToDouble).ToArray();

        public string[] SArr => _values.Select(v => v as string ?? throw new InvalidCastException("A tuple value is not a string")).ToArray();

        public int[] ToIArr() => IArr;

        public long[] ToLArr() => LArr;

        public double[] ToDArr() => DArr;

        public string[] ToSArr() => SArr;

        public object[] ToOArr() => _values.ToArray();

        /// <summary>
        /// The value at index as a tuple of its own.
        /// </summary>
        public HTuple TupleSelect(HTuple index) => new(new[] { _values[index.I] });

        private static int ToInt(object v) => v switch
        {
            int i => i,
            long l => checked((int)l),
            double d when d == Math.Floor(d) => checked((int)d),
            _ => throw new InvalidCastException($"The tuple value {v} is not an integer")
        };

        private static long ToLong(object v) => v switch
        {
            int i => i,
            long l => l,
            double d when d == Math.Floor(d) => checked((long)d),
            _ => throw new InvalidCastException($"The tuple value {v} is not an integer")
        };

        private static double ToDouble(object v) => v switch
        {
            int i => i,
            long l => l,
            double d => d,
            _ => throw new InvalidCastException($"The tuple value {v} is not a number")
        };

        /// <summary>
        /// One value gives that value (numbers in the invariant culture), several give them in
        /// brackets, separated by commas.
        /// </summary>
        public override string ToString()
        {
            static string Text(object v) => Convert.ToString(v, CultureInfo.InvariantCulture);
            return _values.Length == 1 ? Text(_values[0]) : "[" + string.Join(",", _values.Select(Text)) + "]";
        }

        public static implicit operator HTuple(int value) => new(value);
        public static implicit operator HTuple(long value) => new(value);
        public static implicit operator HTuple(double value) => new(value);
        public static implicit operator HTuple(string value) => new(value);
        public static implicit operator HTuple(IntPtr value) => new(value);
        public static implicit operator HTuple(int[] values) => new(values);
        public static implicit operator HTuple(long[] values) => new(values);
        public static implicit operator HTuple(double[] values) => new(values);
        public static implicit operator HTuple(string[] values) => new(values);

        public static implicit operator int(HTuple tuple) => tuple.I;
        public static implicit operator long(HTuple tuple) => tuple.L;
        public static implicit operator double(HTuple tuple) => tuple.D;
        public static implicit operator string(HTuple tuple) => tuple.S;
    }
}
