/*
 * A protocol analysis with nothing to release, so Dispose does no work.
 */
using System;

namespace TelnoRen.Model.Analysis
{
    public class BaseballAnalysis : ProtocolAnalysis, IDisposable
    {
        #region Implementation of ProtocolAnalysis, IDisposable

        public void Dispose()
        {

        }

        #endregion
    }
}
