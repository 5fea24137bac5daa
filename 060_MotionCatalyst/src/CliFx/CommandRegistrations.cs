/*
 * Provides a do-nothing builder extension that returns its builder unchanged.
 */
namespace CliFx
{

    internal static class CommandRegistrations
    {
        internal static CommandLineApplicationBuilder AddCommandsFromThisAssembly(this CommandLineApplicationBuilder builder) => builder;
    }
}
