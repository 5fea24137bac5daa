/*
 * Event arguments carrying a definition file load result in a public, writable field set by the
 * constructor.
 */
using System;

namespace TelnoRen.Collect.Interfaces
{
    public class ErrorLoadingCalibrationEventArgs : EventArgs
    {
        public LoadDefinitionFileResult LoadResult;

        public ErrorLoadingCalibrationEventArgs(LoadDefinitionFileResult loadResult)
        {
            LoadResult = loadResult;
        }
    }
}
