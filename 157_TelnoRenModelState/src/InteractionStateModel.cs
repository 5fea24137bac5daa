/*
 * Holds the current interaction state and raises InteractionStateChanged with each newly assigned
 * value, even when it equals the old one.
 */
namespace TelnoRen.Model.State
{
    public class InteractionStateModel
    {
        /// <summary>
        /// The empty default handler lets the setter raise the event without a null check.
        /// </summary>
        public event InteractionStateDelgate InteractionStateChanged = (interactionState) => { };
        private InteractionStateEnum state;

        public InteractionStateEnum State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
                InteractionStateChanged(state);
            }
        }
   }
}
