// Stand-in for HalconDotNet (MVTec HALCON .NET, device SDK, not served): the error a HALCON
// operator throws.
using System;

namespace HalconDotNet
{
    public class HalconException : Exception
    {
        public HalconException(string message) : base(message)
        {
        }
    }
}
