namespace TelnoRen.Licensing.Core.Infralution
{
    /// <summary>
    /// Convert data to string
    /// </summary>
    public enum TextEncoding
    {
        /// <summary>
        /// Names the text form used to write binary data as a string.
        /// </summary>
        Hex,
        Base32
    }

}
