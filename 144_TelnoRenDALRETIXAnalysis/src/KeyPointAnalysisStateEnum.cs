/*
 * Enumerates a key point's analysis states, where zero means no analysis has been done.
 */
using System.Windows;
using TelnoRen.Common;
using TelnoRen.DALRETIX.Common;
using TelnoRen.Utilities.Extensions;

namespace TelnoRen.DALRETIX.Analysis
{
    public enum KeyPointAnalysisStateEnum
    {
        NoAnalysis = 0,
        OriginalAnalysis,
        User,
        DefaultAnalysis
    }
}
