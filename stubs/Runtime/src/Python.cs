// Stand-in for the bundled Python runtime (Runtime/python.exe) running the launch script launch.pyc,
// which can't be had: the launcher calls `python.exe "<root>/launch.pyc" <command>`; this prints the
// script, the command and the values the launcher hands over, and ends 0 for a known command, 2 else.
// `desktop` also starts the client's start program from the payload (App/OrthoRoom.exe) and leaves it running,
// its output in <ORTHOROOM_DATA_ROOT>/client.log.
using System;
using System.Diagnostics;
using System.IO;

internal static class Python
{
    private static readonly string[] Commands = { "check", "stop", "web", "verify", "desktop" };

    private static int Main(string[] args)
    {
        string script = args.Length > 0 ? args[0] : "", command = args.Length > 1 ? args[1] : "";
        if (Array.IndexOf(Commands, command) < 0)
        {
            Console.Error.WriteLine("launch.pyc: unknown command '" + command + "'");
            return 2;
        }
        Console.WriteLine("script: " + script);
        Console.WriteLine("command: " + command);
        foreach (string name in new[] { "ORTHOROOM_DATA_ROOT", "ORTHOROOM_LAUNCHER", "ORTHOROOM_PROJECTS_ROOT" })
            Console.WriteLine(name + "=" + Environment.GetEnvironmentVariable(name));
        if (command == "desktop")
        {
            string client = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(script)), "App", "OrthoRoom.exe");
            string log = Path.Combine(Environment.GetEnvironmentVariable("ORTHOROOM_DATA_ROOT") ?? ".", "client.log");
            Process.Start(new ProcessStartInfo("/bin/sh", "-c 'mono \"$0\" >\"$1\" 2>&1 &' \"" + client + "\" \"" + log + "\"") { UseShellExecute = false });
            Console.WriteLine("started: " + client);
        }
        return 0;
    }
}
