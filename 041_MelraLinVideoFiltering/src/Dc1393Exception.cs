/*
 * Turns a non-success dc1394 error code into an exception whose message is the code's name, so
 * native debayer results can be checked in one call.
 */
using BayerFilterInterop = MelraLin.Video.Filtering.Interop.BayerFilter;

namespace MelraLin.Video.Filtering
{
    public class Dc1393Exception : System.Exception
    {
        public Dc1393Exception(BayerFilterInterop.dc1394error_t err) : base(err.ToString())
        {
        }

        public static void ThrowIfErr(BayerFilterInterop.dc1394error_t err)
        {
            if (err != BayerFilterInterop.dc1394error_t.DC1394_SUCCESS)
                throw new Dc1393Exception(err);
        }
    }
}
