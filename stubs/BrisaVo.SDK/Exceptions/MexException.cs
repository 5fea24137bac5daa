// Stand-in for the BrisaVo SDK (pressure-mat device SDK): the error the SDK raises for device faults.
using System;

namespace BrisaVo.SDK.Exceptions
{
    public class MexException : Exception
    {
        public MexException(string message) : base(message)
        {
        }
    }
}
