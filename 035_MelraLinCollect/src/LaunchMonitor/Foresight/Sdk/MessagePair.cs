/*
 * Holds one name/value pair of an SMI message, and an untyped list of such pairs that can look up
 * a value by name.
 */
using System.Collections;

namespace MelraLin.Collect.LaunchMonitor.Foresight.Sdk
{
    public class MessagePair
    {
        public readonly string name;
        public string value;

        public MessagePair(string Name, string Value)
        {
            name = Name;
            value = Value;
        }
    }

    public class MessagePairList : ArrayList
    {
        /// <summary>
        /// Returns the value of the first pair whose name matches exactly, case included, or null
        /// when no pair matches.
        /// </summary>
        public string GetValue(string NameTag)
        {
            foreach (MessagePair pair in this)
            {
                if (pair.name == NameTag)
                    return pair.value;
            }
            return null;
        }
    }
}
