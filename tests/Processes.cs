/*
 * Starts the host and the stubs server as separate `dotnet` processes and drives them through
 * standard input. Each process's output lines are gathered into one buffer, which tests poll for
 * expected text. `Server` first finds a free loopback port, passes it to the stubs, and waits
 * until that port number is printed. `Player` points its `PHOTON_SERVER` at a given port and its
 * data folder at a given path. `Run` plays one whole session ending in "quit" and returns
 * everything printed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

/// <summary>
/// Runs the start program (host) and the game server (stubs) as processes, the way the README
/// starts them, and reads what they print.
/// </summary>
public sealed class Proc : IDisposable
{
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();

    Proc(string dll, string args, string dataPath, int port)
    {
        ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, dll) + " " + args)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
            StandardOutputEncoding = Encoding.UTF8
        };
        // Each player process gets its own data folder through this variable, so separate runs can
        // keep separate saved state.
        info.Environment["PERSISTENT_DATA_PATH"] = dataPath;
        info.Environment["PHOTON_SERVER"] = "localhost:" + port;
        process = new Process { StartInfo = info };
        process.OutputDataReceived += (s, e) =>
        {
            // Output events arrive on a thread other than the test's, so appends and reads of
            // `Output` share this lock.
            lock (output)
                output.AppendLine(e.Data);
        };
        process.Start();
        // Events only start flowing after this call, and it must come after `Start`.
        process.BeginOutputReadLine();
    }

    /// <summary>
    /// With the default port, the player is told to use "localhost:1".
    /// </summary>
    public static Proc Player(string dataPath, int port = 1)
    {
        return new Proc("Host.dll", string.Empty, dataPath, port);
    }

    public static Proc Server(out int port)
    {
        // Binding to port 0 lets the system pick a free port; the listener is stopped at once so
        // the stubs can bind that number.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Proc server = new Proc("Stubs.dll", port.ToString(), string.Empty, port);
        // Returns only once the server has printed its port number; otherwise `WaitFor` throws
        // after 40 seconds.
        server.WaitFor(port.ToString());
        return server;
    }

    public static string NewFolder()
    {
        return Directory.CreateTempSubdirectory("drawgame").FullName;
    }

    /// <summary>One run of the start program over the given commands, ended by "quit".</summary>
    public static string Run(string dataPath, params string[] commands)
    {
        using (Proc p = Player(dataPath))
        {
            p.Send(commands);
            p.Send("quit");
            // The timed wait fails the test after 60 seconds; the untimed wait after it lets the
            // asynchronous output reading finish before `Output` is read.
            Assert.True(p.process.WaitForExit(60000), "the start program did not end");
            p.process.WaitForExit();
            return p.Output;
        }
    }

    public string Output
    {
        get
        {
            lock (output)
                return output.ToString();
        }
    }

    public void Send(params string[] lines)
    {
        foreach (string line in lines)
            process.StandardInput.WriteLine(line);
        process.StandardInput.Flush();
    }

    /// <summary>Waits until the output after position `from` holds the text; returns the output from there.</summary>
    public string WaitFor(string text, int from = 0, double seconds = 40)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (DateTime.Now < end)
        {
            string now = Output;
            // `from` is clamped to the current length, so a position past the end does not throw.
            // For example, with `from` 100 and 40 characters of output, the search starts at 40
            // and finds nothing yet. The comparison is ordinal.
            if (now.IndexOf(text, Math.Min(from, now.Length), StringComparison.Ordinal) >= 0)
                return now.Substring(Math.Min(from, now.Length));
            Thread.Sleep(50);
        }
        throw new Xunit.Sdk.XunitException("no \"" + text + "\" in:\n" + Output.Substring(Math.Min(from, Output.Length)));
    }

    public void Dispose()
    {
        // `Kill(true)` also ends any child processes.
        if (!process.HasExited)
            process.Kill(true);
        process.WaitForExit();
    }
}
