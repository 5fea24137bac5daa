/*
 * Tells TriggerEnabledChanged handlers which trigger changed and its enabled state, with both
 * values held in readonly fields that the constructor fixes.
 */
namespace EltaZa.LightingControl
{
    using System;

    public class TriggerEnabledChangedEventArgs : EventArgs
    {
        public readonly Int32 TriggerId;
        public readonly Boolean Enabled;

        public TriggerEnabledChangedEventArgs(Int32 triggerId, Boolean enabled)
        {
            this.TriggerId = triggerId;
            this.Enabled = enabled;
        }
    }
}
