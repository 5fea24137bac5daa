/*
 * BaseCustomException subclass whose Message starts with its own type name and a colon.
 */
using System.Diagnostics;

namespace TelnoRen.Common.Exceptions
{
    public class SCNoLicenseException : BaseCustomException
    {
        [DebuggerStepThrough]
        public SCNoLicenseException(string message) : base(message)
        {
        }

        public override string Prefix => "SCNoLicenseException: ";
    }
}
