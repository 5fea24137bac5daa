namespace MelraLin.Utils.Extensions
{
    public static class StringFormatExtensions
    {
        /// <summary>
        /// Fills the {0}, {1}, ... placeholders of format with args, as string.Format does.
        /// </summary>
        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
