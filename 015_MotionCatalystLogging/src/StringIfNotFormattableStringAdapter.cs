using System;

namespace MotionCatalyst.Logging
{
    /// <summary>
    /// Lets a plain string bind to the string overloads while an interpolated string still prefers
    /// the FormattableString overloads, so its structure is not flattened.
    /// </summary>
    public readonly struct StringIfNotFormattableStringAdapter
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

        /// <summary>
        /// Throws so a missing FormattableString overload fails at runtime rather than silently
        /// losing structured arguments.
        /// </summary>
        public static implicit operator StringIfNotFormattableStringAdapter(System.FormattableString fs)
        {
            // This should never be called if all FormattableString overloads are properly defined.
            // If we reach here, it indicates a missing overload or a compiler issue.
            throw new InvalidOperationException(
                $"FormattableString passed to StringIfNotFormattableStringAdapter. " +
                $"This indicates a missing FormattableString overload for the logging method being called. " +
                $"FormattableString content: '{fs}'. " +
                $"Please add the missing overload or use .ToString() to convert to string explicitly.");
        }

        public override string ToString()
        {
            return this.String;
        }
    }
}
