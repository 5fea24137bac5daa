/*
 * Defines an exception type for analysis entries that adds no data of its own; each constructor
 * passes its arguments straight to the matching Exception constructor.
 */
using System;
using System.Runtime.Serialization;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis
{
    [Serializable]
    public class AnalysisEntryDisposedException : Exception
    {
        public AnalysisEntryDisposedException()
        {
        }

        public AnalysisEntryDisposedException(string message) : base(message)
        {
        }

        public AnalysisEntryDisposedException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets serialization rebuild the exception, restoring only the base Exception state.
        /// </summary>
        protected AnalysisEntryDisposedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
