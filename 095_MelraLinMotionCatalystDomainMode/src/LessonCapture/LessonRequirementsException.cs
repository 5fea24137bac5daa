/*
 * Exception type with the three standard constructors, marked Serializable. The last constructor
 * keeps an inner exception as the cause.
 */
using System;

namespace MelraLin.MotionCatalyst.DomainModel.LessonCapture
{
    [Serializable]
    public class LessonRequirementsException : Exception
    {
        public LessonRequirementsException() { }
        public LessonRequirementsException(string message) : base(message) { }
        public LessonRequirementsException(string message, Exception innerException) : base(message, innerException) { }
    }
}
