/*
 * Wraps a plain string so that a parameter of this type accepts strings through an implicit
 * conversion, while converting a FormattableString to it throws InvalidOperationException at run
 * time.
 */
namespace TelnoRen.Services.Logging
{
    public struct StringIfNotFormattableStringAdapter
    {
        public string String { get; }

        public StringIfNotFormattableStringAdapter(string s)
        {
            String = s;
        }

        public static implicit operator StringIfNotFormattableStringAdapter(string s)
        {
            return new StringIfNotFormattableStringAdapter(s);
        }

        public static implicit operator StringIfNotFormattableStringAdapter(System.FormattableString fs)
        {
            throw new System.InvalidOperationException("Missing FormattableString overload of method taking this type as argument");
        }

        /// <summary>
        /// Returns null for a default-constructed instance, since String is then unset.
        /// </summary>
        public override string ToString()
        {
            return String;
        }
    }
}
