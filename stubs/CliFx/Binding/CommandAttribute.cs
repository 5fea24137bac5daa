// Stand-in for CliFx: marks a command class; no name makes it the default command.
using System;

namespace CliFx.Binding
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CommandAttribute : Attribute
    {
        public CommandAttribute()
        {
        }

        public CommandAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string Description { get; set; }
    }
}
