// Stand-in for ManyConsole: picks the command named by the first argument, parses its options
// (-d value, --dir value, -d=value, /d value) and runs it; returns its exit code, or -1 on a usage error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ManyConsole
{
    public static class ConsoleCommandDispatcher
    {
        private const int UsageError = -1;

        public static int DispatchCommand(IEnumerable<ConsoleCommand> commands, string[] arguments, TextWriter consoleOut)
        {
            ArgumentNullException.ThrowIfNull(commands);
            var all = commands.ToList();
            var args = (arguments ?? Array.Empty<string>()).ToList();
            consoleOut ??= TextWriter.Null;

            ConsoleCommand command = null;
            if (args.Count > 0)
            {
                command = all.FirstOrDefault(c => string.Equals(c.Command, args[0], StringComparison.OrdinalIgnoreCase));
                if (command != null)
                {
                    args.RemoveAt(0);
                }
            }
            // A program with a single command runs it without its name.
            if (command == null && all.Count == 1)
            {
                command = all[0];
            }
            if (command == null)
            {
                if (args.Count > 0 && !IsHelp(args[0]))
                {
                    consoleOut.WriteLine($"Unknown command '{args[0]}'.");
                }
                WriteCommandList(all, consoleOut);
                return UsageError;
            }
            if (args.Any(IsHelp))
            {
                WriteCommandHelp(command, consoleOut);
                return UsageError;
            }

            var remaining = new List<string>();
            var seen = new HashSet<ConsoleOption>();
            for (var i = 0; i < args.Count; i++)
            {
                var token = args[i];
                if (!TrySplitOption(token, out var name, out var inlineValue))
                {
                    remaining.Add(token);
                    continue;
                }
                // Only whole option names match here, so a token such as -v+, -v- or a bundle like
                // -abc goes to Run as a plain argument. The Mono.Options parser behind ManyConsole
                // reads -v+ and -v- as setting or clearing a flag, calling the action with null to
                // clear it, and splits bundled one-letter flags.
                var option = command.Options.FirstOrDefault(o => o.Names.Contains(name, StringComparer.Ordinal));
                if (option == null)
                {
                    remaining.Add(token);
                    continue;
                }
                string value = null;
                if (option.TakesValue)
                {
                    if (inlineValue != null)
                    {
                        value = inlineValue;
                    }
                    else if (i + 1 < args.Count)
                    {
                        value = args[++i];
                    }
                    else
                    {
                        consoleOut.WriteLine($"Missing value for option {option.Display}.");
                        WriteCommandHelp(command, consoleOut);
                        return UsageError;
                    }
                }
                else
                {
                    value = inlineValue ?? name;
                }
                option.Action(value);
                seen.Add(option);
            }

            var missing = command.Options.Where(o => o.IsRequired && !seen.Contains(o)).ToArray();
            if (missing.Length > 0)
            {
                consoleOut.WriteLine("Missing option(s): " + string.Join(", ", missing.Select(o => o.Display)));
                WriteCommandHelp(command, consoleOut);
                return UsageError;
            }

            return command.Run(remaining.ToArray());
        }

        public static IEnumerable<ConsoleCommand> FindCommandsInSameAssemblyAs(Type typeInSameAssembly)
        {
            ArgumentNullException.ThrowIfNull(typeInSameAssembly);
            return typeInSameAssembly.Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(ConsoleCommand)) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .OrderBy(t => t.Name, StringComparer.Ordinal)
                .Select(t => (ConsoleCommand)Activator.CreateInstance(t))
                .ToArray();
        }

        private static bool IsHelp(string token) => token is "-h" or "--help" or "/?" or "-?" or "help";

        private static bool TrySplitOption(string token, out string name, out string inlineValue)
        {
            name = null;
            inlineValue = null;
            string body;
            if (token.StartsWith("--", StringComparison.Ordinal))
            {
                body = token[2..];
            }
            else if (token.Length > 1 && (token[0] == '-' || token[0] == '/'))
            {
                body = token[1..];
            }
            else
            {
                return false;
            }
            var sep = body.IndexOfAny(new[] { '=', ':' });
            if (sep >= 0)
            {
                inlineValue = body[(sep + 1)..];
                body = body[..sep];
            }
            name = body;
            return body.Length > 0;
        }

        private static void WriteCommandList(IEnumerable<ConsoleCommand> commands, TextWriter output)
        {
            output.WriteLine("Available commands:");
            foreach (var c in commands)
            {
                output.WriteLine($"    {c.Command,-30} - {c.OneLineDescription}");
            }
        }

        private static void WriteCommandHelp(ConsoleCommand command, TextWriter output)
        {
            output.WriteLine($"'{command.Command}' - {command.OneLineDescription}");
            if (!string.IsNullOrEmpty(command.LongDescription))
            {
                output.WriteLine(command.LongDescription);
            }
            foreach (var o in command.Options)
            {
                output.WriteLine($"  {(o.IsRequired ? "*" : " ")} {o.Display,-30} {o.Description}");
            }
        }
    }
}
