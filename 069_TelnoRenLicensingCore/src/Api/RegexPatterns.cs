/*
 * Shared regular-expression constants used by validation attributes.
 */
namespace TelnoRen.Licensing.Core.Api
{
    public static class RegexPatterns
    {
        /// <summary>
        /// Two to four dot-separated numbers. For example, "1.2" and "10.0.12345" match, while "1"
        /// and "1.2.3.4.5" do not.
        /// </summary>
        public const string Version = @"^(\d{1,3}\.\d{1,3})(\.\d{1,5}){0,2}$";
    }
}
