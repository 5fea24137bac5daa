namespace TelnoRen.Common.Interfaces
{
    /// <summary>
    /// Gives an enum member an explicit display text, e.g. [StringValue("Back left Z")], so the
    /// text can differ from the member name.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public sealed class StringValueAttribute : System.Attribute
    {
        public StringValueAttribute(string value)
        {
            Value = value;
        }

        /// <summary>
        /// The text given in the attribute, unchanged.
        /// </summary>
        public string Value { get; }
    }
}
