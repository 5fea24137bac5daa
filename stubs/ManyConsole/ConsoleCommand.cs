// Stand-in for ManyConsole: a command that declares its name and its options ("d|dir=" prototypes) in its
// constructor; the dispatcher hands it each option's value and then calls Run with the arguments left over.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ManyConsole
{
    public abstract class ConsoleCommand
    {
        private readonly List<ConsoleOption> _options = new();

        public string Command { get; private set; }

        public string OneLineDescription { get; private set; }

        public string LongDescription { get; private set; }

        internal IReadOnlyList<ConsoleOption> Options => _options;

        public ConsoleCommand IsCommand(string command, string oneLineDescription = "")
        {
            Command = command;
            OneLineDescription = oneLineDescription;
            return this;
        }

        public ConsoleCommand HasLongDescription(string longDescription)
        {
            LongDescription = longDescription;
            return this;
        }

        public ConsoleCommand HasOption(string prototype, string description, Action<string> action) =>
            Add(prototype, description, action, isRequired: false);

        public ConsoleCommand HasRequiredOption(string prototype, string description, Action<string> action) =>
            Add(prototype, description, action, isRequired: true);

        public abstract int Run(string[] remainingArguments);

        private ConsoleCommand Add(string prototype, string description, Action<string> action, bool isRequired)
        {
            ArgumentNullException.ThrowIfNull(prototype);
            ArgumentNullException.ThrowIfNull(action);
            // "p|product=": names separated by '|'; a trailing '=' (or ':') means the option takes a value.
            var takesValue = prototype.EndsWith('=') || prototype.EndsWith(':');
            // This stub gives ':' and '=' the same flag. In Mono.Options, whose prototypes
            // ManyConsole options use, '=' marks a required value and ':' an optional one.
            var names = prototype.TrimEnd('=', ':').Split('|', StringSplitOptions.RemoveEmptyEntries);
            _options.Add(new ConsoleOption(names, description, action, takesValue, isRequired));
            return this;
        }
    }

    internal sealed class ConsoleOption
    {
        public ConsoleOption(IReadOnlyList<string> names, string description, Action<string> action, bool takesValue, bool isRequired)
        {
            Names = names;
            Description = description;
            Action = action;
            TakesValue = takesValue;
            IsRequired = isRequired;
        }

        public IReadOnlyList<string> Names { get; }
        public string Description { get; }
        public Action<string> Action { get; }
        public bool TakesValue { get; }
        public bool IsRequired { get; }

        public string Display => string.Join(", ", Names.Select(n => (n.Length == 1 ? "-" : "--") + n)) + (TakesValue ? "=VALUE" : "");
    }
}
