/*
 * Immutable pair of a pass/fail flag and a message, both fixed in the constructor.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate
{
    public sealed class ConstraintResult
    {
        /// <summary>
        /// Stored exactly as given; a null message is not rejected.
        /// </summary>
        public readonly string Message;

        public readonly bool Success;

        public ConstraintResult(bool success, string message)
        {
            Success = success;
            Message = message;
        }
    }
}
