/*
 * Pairs a pass/fail flag with a message, both fixed when the object is built.
 */
namespace MelraLin.Collect.SensorPlate
{
    public class ConstraintResult
    {
        public readonly string Message;
        public readonly bool Success;

        public ConstraintResult(bool success, string message)
        {
            Success = success;
            Message = message;
        }
    }
}
