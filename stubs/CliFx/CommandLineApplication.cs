// Stand-in for CliFx: parses the command line (command name, then --name / -n options with their values),
// binds the options to the chosen command's properties and runs it; returns the exit code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CliFx.Binding;
using CliFx.Infrastructure;

namespace CliFx
{
    public sealed class CommandLineApplication
    {
        private const int InputErrorExitCode = 1;
        private readonly IReadOnlyList<CommandDescriptor> _commands;
        private readonly IConsole _console;

        internal CommandLineApplication(IReadOnlyList<CommandDescriptor> commands, IConsole console)
        {
            _commands = commands.ToArray();
            _console = console;
        }

        public ValueTask<int> RunAsync() => RunAsync(Environment.GetCommandLineArgs().Skip(1).ToArray());

        public async ValueTask<int> RunAsync(IReadOnlyList<string> commandLineArguments)
        {
            ArgumentNullException.ThrowIfNull(commandLineArguments);
            var args = commandLineArguments.ToList();

            // The command: the first argument when it names one, else the default command.
            var descriptor = args.Count > 0 && !IsOptionToken(args[0])
                ? _commands.FirstOrDefault(c => !c.IsDefault && string.Equals(c.Name, args[0], StringComparison.OrdinalIgnoreCase))
                : null;
            if (descriptor != null)
            {
                args.RemoveAt(0);
            }
            else
            {
                descriptor = _commands.FirstOrDefault(c => c.IsDefault);
            }

            // Only the help options are built in here. CliFx also answers --version with the
            // application version, but this stub has no such option, so --version fails as an
            // unknown option unless the command declares one.
            if (args.Any(a => a is "--help" or "-h" or "-?"))
            {
                await _console.Output.WriteLineAsync(GetHelpText(descriptor)).ConfigureAwait(false);
                return 0;
            }
            if (descriptor == null)
            {
                await _console.Error.WriteLineAsync(args.Count > 0 ? $"Unknown command '{args[0]}'." : "No command given.").ConfigureAwait(false);
                await _console.Error.WriteLineAsync(GetHelpText(null)).ConfigureAwait(false);
                return InputErrorExitCode;
            }

            ICommand command;
            try
            {
                command = descriptor.CreateInstance();
                Bind(descriptor, command, args);
            }
            catch (CommandInputException e)
            {
                await _console.Error.WriteLineAsync(e.Message).ConfigureAwait(false);
                await _console.Error.WriteLineAsync(GetHelpText(descriptor)).ConfigureAwait(false);
                return InputErrorExitCode;
            }

            try
            {
                await command.ExecuteAsync(_console).ConfigureAwait(false);
                return 0;
            }
            catch (CommandException e)
            {
                if (!string.IsNullOrWhiteSpace(e.Message))
                {
                    await _console.Error.WriteLineAsync(e.Message).ConfigureAwait(false);
                }
                if (e.ShowHelp)
                {
                    await _console.Output.WriteLineAsync(GetHelpText(descriptor)).ConfigureAwait(false);
                }
                return e.ExitCode;
            }
            catch (Exception e)
            {
                await _console.Error.WriteLineAsync(e.ToString()).ConfigureAwait(false);
                return InputErrorExitCode;
            }
        }

        /// <summary>
        /// "--name", "--name=value", "-n" and stacked flags "-abc" are options; "-5" or "-90.5" (a negative number) and "-" are values.
        /// </summary>
        private static bool IsOptionToken(string token) =>
            token.Length >= 2 && token[0] == '-' && (token[1] == '-' ? token.Length > 2 : char.IsLetter(token[1]));

        private static void Bind(CommandDescriptor descriptor, ICommand command, IReadOnlyList<string> args)
        {
            // Values given per option, in order; an option given twice adds its values.
            var given = new Dictionary<CommandOptionDescriptor, List<string>>();
            List<string> current = null;

            foreach (var token in args)
            {
                if (!IsOptionToken(token))
                {
                    if (current == null)
                    {
                        // Positional arguments are not supported in this stub: a value that comes
                        // before any option fails here as an unexpected argument, whereas CliFx
                        // binds such values to the command's parameters.
                        throw new CommandInputException($"Unexpected argument '{token}'.");
                    }
                    current.Add(token);
                    continue;
                }

                if (token.StartsWith("--", StringComparison.Ordinal))
                {
                    var body = token[2..];
                    string inlineValue = null;
                    var eq = body.IndexOf('=', StringComparison.Ordinal);
                    if (eq >= 0)
                    {
                        inlineValue = body[(eq + 1)..];
                        body = body[..eq];
                    }
                    var option = descriptor.Options.FirstOrDefault(o => string.Equals(o.Name, body, StringComparison.OrdinalIgnoreCase))
                        ?? throw new CommandInputException($"Unknown option '--{body}'.");
                    current = Values(given, option);
                    if (inlineValue != null)
                    {
                        current.Add(inlineValue);
                    }
                }
                else
                {
                    // One or more short names; the values that follow go to the last one.
                    foreach (var c in token[1..])
                    {
                        var option = descriptor.Options.FirstOrDefault(o => o.ShortName == c)
                            ?? throw new CommandInputException($"Unknown option '-{c}'.");
                        current = Values(given, option);
                    }
                }
            }

            // Options are filled only from the command line. CliFx can also take an option's value
            // from an environment variable, which this stub never reads, so a required option set
            // only there counts as missing here.
            var missing = descriptor.Options.Where(o => o.IsRequired && !given.ContainsKey(o)).ToArray();
            if (missing.Length > 0)
            {
                throw new CommandInputException("Missing required option(s): " + string.Join(", ", missing.Select(o => o.DisplayName)) + ".");
            }

            foreach (var (option, values) in given)
            {
                object value;
                try
                {
                    if (option.IsSequence)
                    {
                        value = ValueConverter.ConvertSequence(option.Property.PropertyType, values);
                    }
                    else if (values.Count > 1)
                    {
                        throw new CommandInputException($"Option {option.DisplayName} takes one value but was given {values.Count}.");
                    }
                    else if (values.Count == 0 && !option.IsFlag)
                    {
                        throw new CommandInputException($"Option {option.DisplayName} needs a value.");
                    }
                    else
                    {
                        value = ValueConverter.ConvertSingle(option.Property.PropertyType, values.Count == 0 ? null : values[0]);
                    }
                }
                catch (Exception e) when (e is FormatException or ArgumentException or OverflowException or InvalidCastException or NotSupportedException)
                {
                    throw new CommandInputException($"Invalid value for option {option.DisplayName}: {e.Message}");
                }
                option.Property.SetValue(command, value);
            }
        }

        private static List<string> Values(Dictionary<CommandOptionDescriptor, List<string>> given, CommandOptionDescriptor option)
        {
            if (!given.TryGetValue(option, out var list))
            {
                list = new List<string>();
                given[option] = list;
            }
            return list;
        }

        private string GetHelpText(CommandDescriptor descriptor)
        {
            var sb = new StringBuilder();
            if (descriptor == null)
            {
                sb.AppendLine("Commands:");
                foreach (var c in _commands)
                {
                    sb.AppendLine(CultureInfo.InvariantCulture, $"  {(c.IsDefault ? "(default)" : c.Name),-28} {c.Description}");
                }
                return sb.ToString();
            }

            sb.AppendLine(CultureInfo.InvariantCulture, $"{(descriptor.IsDefault ? "(default command)" : descriptor.Name)}: {descriptor.Description}");
            sb.AppendLine("Options:");
            foreach (var o in descriptor.Options)
            {
                sb.AppendLine(CultureInfo.InvariantCulture, $"  {(o.IsRequired ? "* " : "  ")}{o.DisplayName,-26} {o.Description}");
            }
            sb.AppendLine(CultureInfo.InvariantCulture, $"    {"-h|--help",-26} Shows help text.");
            if (descriptor.IsDefault && _commands.Count > 1)
            {
                sb.AppendLine("Commands:");
                foreach (var c in _commands.Where(c => !c.IsDefault))
                {
                    sb.AppendLine(CultureInfo.InvariantCulture, $"  {c.Name,-28} {c.Description}");
                }
            }
            return sb.ToString();
        }

        private sealed class CommandInputException : Exception
        {
            public CommandInputException(string message) : base(message)
            {
            }
        }
    }
}
