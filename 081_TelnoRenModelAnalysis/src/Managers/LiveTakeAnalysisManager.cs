/*
 * Holds no state: its constructor and Dispose are empty, and AnalysisModel creates and disposes
 * it.
 */
using System;

namespace TelnoRen.Model.Analysis.Managers
{
    public class LiveTakeAnalysisManager : IDisposable
    {

        public LiveTakeAnalysisManager()
        {
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
        }

        #endregion
    }
}
