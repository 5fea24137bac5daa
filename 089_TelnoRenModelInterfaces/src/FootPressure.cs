/*
 * Coarse four-level pressure ratings for six regions of the feet: front, middle and back on each
 * side.
 */
namespace TelnoRen.Model.Interfaces
{
    public enum FootPressureLevel
    {
        /// <summary>
        /// None is the zero value, so every unset FootPressure field reads as None.
        /// </summary>
        None,
        Light,
        Medium,
        High
    }

    public class FootPressure
    {
        public FootPressureLevel LeftFront;
        public FootPressureLevel RightFront;

        public FootPressureLevel LeftMiddle;
        public FootPressureLevel RightMiddle;

        public FootPressureLevel LeftBack;
        public FootPressureLevel RightBack;
    }
}
