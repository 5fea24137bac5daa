// What CliFx's source generator adds to each command (the generator does not run in this build): the command's
// descriptor, read from its [Command] and [CommandOption] attributes, which Program.Main and CommandRegistrations register.
using CliFx.Binding;

namespace MelraLin.App.Commands;

public partial class StartAppCommand
{
    public static CommandDescriptor Descriptor { get; } = CommandDescriptor.For<StartAppCommand>();
}
