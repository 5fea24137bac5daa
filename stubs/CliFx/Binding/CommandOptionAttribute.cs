// Stand-in for CliFx: binds a property to the option --name (and -c when a short name is given).
using System;

namespace CliFx.Binding
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CommandOptionAttribute : Attribute
    {
        public CommandOptionAttribute(string name)
        {
            Name = name;
        }

        public CommandOptionAttribute(string name, char shortName)
            : this(name)
        {
            ShortName = shortName;
        }

        public string Name { get; }

        public char? ShortName { get; }

        public string Description { get; set; }

        public bool IsRequired { get; set; }
    }
}
