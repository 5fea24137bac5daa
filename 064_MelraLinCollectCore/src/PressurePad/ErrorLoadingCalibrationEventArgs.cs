/*
 * Event arguments that carry a LoadDefinitionFileResult to handlers of a loading error.
 */
using System;

namespace MelraLin.Collect.Core.PressurePad;

public class ErrorLoadingCalibrationEventArgs : EventArgs
{
    public LoadDefinitionFileResult LoadResult;

    public ErrorLoadingCalibrationEventArgs(LoadDefinitionFileResult loadResult)
    {
        LoadResult = loadResult;
    }
}
