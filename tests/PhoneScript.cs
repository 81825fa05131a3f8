using Xunit;
using System.Diagnostics;

// One phone at a time: the job tests drive real timeouts (BLE, firmware transfer), which a machine
// running several phones and their backends at once would miss.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace prilalin.lorremex.Tests;

/// <summary>
/// Runs the phone stand-in (stubs/Host) on a data folder of its own with a script of commands,
/// as a user would type them, and gives back what the screen showed.
/// </summary>
public sealed class PhoneScript : IDisposable
{
    public static readonly string[] FirstLogin = ["tap Skip", "tap Log in", "toggle I have read", "tap Next", "back"];

    private readonly string _data = Directory.CreateTempSubdirectory("phone").FullName;

    /// <summary>The serial of the simulated wallbox in range (the host's default when null).</summary>
    public string Serial { get; init; }

    public string Run(params string[] commands)
    {
        var host = Path.Combine(AppContext.BaseDirectory, "Host.dll");
        var start = new ProcessStartInfo("dotnet", [host, "--data", _data, .. Serial is null ? Array.Empty<string>() : ["--serial", Serial]])
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        using var process = Process.Start(start)!;
        var output = process.StandardOutput.ReadToEndAsync();
        var errors = process.StandardError.ReadToEndAsync();
        foreach (var command in commands.Append("quit"))
            process.StandardInput.WriteLine(command);
        process.StandardInput.Close();
        if (!process.WaitForExit(TimeSpan.FromMinutes(3)))
        {
            process.Kill(true);
            throw new TimeoutException(output.IsCompleted ? output.Result : "the phone did not finish");
        }
        return output.Result + errors.Result;
    }

    /// <summary>What the screen showed after the command, up to the next one.</summary>
    public static string After(string output, string command)
    {
        var start = output.LastIndexOf($"> {command}\n", StringComparison.Ordinal);
        Assert.True(start >= 0, $"'{command}' was not run:\n{output}");
        var end = output.IndexOf("\n> ", start + 1, StringComparison.Ordinal);
        return end < 0 ? output[start..] : output[start..end];
    }

    public void Dispose() => Directory.Delete(_data, true);
}
