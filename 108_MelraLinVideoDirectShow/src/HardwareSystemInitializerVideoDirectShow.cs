/*
 * Initializer for the DirectShow video system whose initialization does no work and always reports
 * success.
 */
using DirectShowLib;
using MelraLin.Collect.Core;

namespace MelraLin.Video.DirectShow
{
    public sealed class HardwareSystemInitializerVideoDirectShow : HardwareSystemInitializerBase
    {
        public HardwareSystemInitializerVideoDirectShow(bool enable)
        {
        }

        protected override bool InitializeInternal()
        {
            return true;
        }
    }
}
