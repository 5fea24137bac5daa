using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;

namespace MelraLin.Win32.Interop.Win32;

/// <summary>
/// The hand-shake with a broker that started this process: the broker passes the name of its named
/// pipe as "--broker-pipe NAME"; the process connects, announces itself ("HELLO pid") and waits for
/// "OK" before it goes on. Without the argument nothing happens; a failed hand-shake ends the
/// process, since the broker is waiting for an answer the process cannot give.
/// </summary>
public static class BrokerHandshakeContext
{
    public const string PipeArgument = "--broker-pipe";
    public const int ExitCodeHandshakeFailed = 3;

    private static readonly TimeSpan HandshakeTimeout = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Takes "--broker-pipe NAME" out of <paramref name="args"/> (so the command line parser never
    /// sees it) and does the hand-shake; ends the process when the argument has no name or the
    /// broker does not answer.
    /// </summary>
    public static void InitializeFromArgsOrExit(ref string[] args)
    {
        ArgumentNullException.ThrowIfNull(args);
        var index = Array.FindIndex(args, a => string.Equals(a, PipeArgument, StringComparison.OrdinalIgnoreCase));
        if (index < 0)
        {
            return;
        }

        if (index + 1 >= args.Length || string.IsNullOrWhiteSpace(args[index + 1]))
        {
            Exit($"{PipeArgument} needs the name of the broker's pipe.");
            return;
        }

        var pipeName = args[index + 1];
        args = args.Where((_, i) => i != index && i != index + 1).ToArray();

        try
        {
            using var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
            pipe.Connect((int)HandshakeTimeout.TotalMilliseconds);
            using var reader = new StreamReader(pipe);
            using var writer = new StreamWriter(pipe) { AutoFlush = true };
            writer.WriteLine($"HELLO {Environment.ProcessId}");
            var readReply = reader.ReadLineAsync();
            if (!readReply.Wait(HandshakeTimeout))
            {
                Exit($"The broker on pipe '{pipeName}' did not answer the hand-shake.");
                return;
            }
            var reply = readReply.Result;
            if (!string.Equals(reply?.Trim(), "OK", StringComparison.OrdinalIgnoreCase))
            {
                Exit($"The broker on pipe '{pipeName}' refused the hand-shake ({reply ?? "no answer"}).");
                return;
            }
        }
        catch (Exception e) when (e is IOException or TimeoutException or UnauthorizedAccessException)
        {
            Exit($"The hand-shake with the broker on pipe '{pipeName}' failed: {e.Message}");
            return;
        }
    }

    // Logging is not set up yet when this runs, so the reason goes to standard error.
    private static void Exit(string reason)
    {
        Console.Error.WriteLine(reason);
        Environment.Exit(ExitCodeHandshakeFailed);
    }
}
