/*
 * Holds the force plate state, created once in the constructor with its default sample rate.
 */
namespace TelnoRen.Model.State
{
    public class HardwareState
    {
        #region PROPERTIES
        public ForcePlateState ForcePlate { get; private set; }

        #endregion
        #region CONSTRUCTORS
        public HardwareState()
        {
            ForcePlate = new ForcePlateState();
        }
        #endregion
    }
}
