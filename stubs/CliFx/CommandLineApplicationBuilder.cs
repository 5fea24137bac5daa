// Stand-in for CliFx: collects the commands of a command-line application and builds it.
using System;
using System.Collections.Generic;
using CliFx.Binding;
using CliFx.Infrastructure;

namespace CliFx
{
    public sealed class CommandLineApplicationBuilder
    {
        private readonly List<CommandDescriptor> _commands = new();

        public CommandLineApplicationBuilder AddCommand(CommandDescriptor descriptor)
        {
            ArgumentNullException.ThrowIfNull(descriptor);
            if (!_commands.Contains(descriptor))
            {
                _commands.Add(descriptor);
            }
            return this;
        }

        /// <summary>
        /// Build always attaches the process console here, while the CliFx builder also lets a
        /// different console be supplied.
        /// </summary>
        public CommandLineApplication Build() => new(_commands, new SystemConsole());
    }
}
