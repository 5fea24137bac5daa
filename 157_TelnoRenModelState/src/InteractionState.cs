/*
 * Holds one interaction state and passes the new value to subscribers on each assignment.
 */
using TelnoRen.Model.Interfaces;
using TelnoRen.Services.Logging;

namespace TelnoRen.Model.State
{
    public class InteractionState
    {
        private InteractionStateEnum state;
        /// <summary>
        /// Starts with an empty handler, so raising it with no subscribers does not throw.
        /// </summary>
        public event InteractionStateDelgate InteractionStateChanged = (InteractionStateEnum p) => { };

        public InteractionStateEnum State
        {
            get
            {
                return state;
            }

            set
            {
                // Raised even when the assigned value equals the current one.
                state = value;
                InteractionStateChanged(state);
            }
        }
    }
}
