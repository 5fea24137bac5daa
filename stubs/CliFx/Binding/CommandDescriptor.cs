// Stand-in for CliFx: what the source generator writes as a command's static Descriptor — its name, description
// and options, read here from the command's attributes, plus a way to make an instance.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace CliFx.Binding
{
    public sealed class CommandDescriptor
    {
        private CommandDescriptor(Type type, string name, string description, IReadOnlyList<CommandOptionDescriptor> options)
        {
            Type = type;
            Name = name;
            Description = description;
            Options = options;
        }

        public Type Type { get; }

        /// <summary>The command's name; null for the default command.</summary>
        public string Name { get; }

        public string Description { get; }

        public bool IsDefault => string.IsNullOrWhiteSpace(Name);

        public IReadOnlyList<CommandOptionDescriptor> Options { get; }

        public static CommandDescriptor For<TCommand>() where TCommand : ICommand => For(typeof(TCommand));

        public static CommandDescriptor For(Type commandType)
        {
            ArgumentNullException.ThrowIfNull(commandType);
            if (!typeof(ICommand).IsAssignableFrom(commandType))
            {
                throw new ArgumentException($"{commandType.FullName} does not implement {nameof(ICommand)}.", nameof(commandType));
            }
            var attribute = commandType.GetCustomAttribute<CommandAttribute>()
                ?? throw new ArgumentException($"{commandType.FullName} has no [Command] attribute.", nameof(commandType));

            // Only options are read here; CliFx also reads parameters and environment-variable
            // fallbacks.
            var options = commandType
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => (Property: p, Attribute: p.GetCustomAttribute<CommandOptionAttribute>()))
                .Where(x => x.Attribute != null)
                .Select(x => new CommandOptionDescriptor(
                    x.Property,
                    x.Attribute.Name,
                    x.Attribute.ShortName,
                    x.Attribute.Description,
                    x.Attribute.IsRequired || x.Property.IsDefined(typeof(RequiredMemberAttribute), false)))
                .ToArray();

            return new CommandDescriptor(commandType, attribute.Name, attribute.Description, options);
        }

        /// <summary>
        /// Always calls the parameterless constructor; CliFx goes through the type activator
        /// configured on its builder.
        /// </summary>
        public ICommand CreateInstance() => (ICommand)Activator.CreateInstance(Type);
    }

    public sealed class CommandOptionDescriptor
    {
        internal CommandOptionDescriptor(PropertyInfo property, string name, char? shortName, string description, bool isRequired)
        {
            Property = property;
            Name = name;
            ShortName = shortName;
            Description = description;
            IsRequired = isRequired;
        }

        public PropertyInfo Property { get; }

        public string Name { get; }

        public char? ShortName { get; }

        public string Description { get; }

        public bool IsRequired { get; }

        /// <summary>True when the property takes several values (an array or list).</summary>
        public bool IsSequence => ValueConverter.GetElementType(Property.PropertyType) != null;

        public bool IsFlag => Nullable.GetUnderlyingType(Property.PropertyType) is { } t ? t == typeof(bool) : Property.PropertyType == typeof(bool);

        public string DisplayName => ShortName is { } c ? $"-{c}|--{Name}" : $"--{Name}";
    }
}
