using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using OfficePlanner;
using UnityEngine;
using Xunit;

// The client's start modes, through OrthoRoom.exe or the Planner component as the start program joins them.
public class StartTests
{
    static readonly string Home = Path.Combine(Path.GetTempPath(), "orthoroom-start-" + Guid.NewGuid().ToString("N"));

    static int Start(params string[] args)
    {
        var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Path.GetDirectoryName(typeof(StartTests).Assembly.Location), "OrthoRoom.exe") + "\" " + string.Join(" ", args)) { UseShellExecute = false, RedirectStandardOutput = true };
        info.EnvironmentVariables["XDG_DATA_HOME"] = Home;
        using (var process = Process.Start(info))
        {
            process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120000));
            return process.ExitCode;
        }
    }

    [Fact]
    public void WithoutArgumentsTheLoginScreenRunsAndALoginEndsInTheCommandError()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Home);
        var faults = new List<string>();
        Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Exception) faults.Add(text); };
        var planner = new GameObject("Planner").AddComponent<Planner>();
        planner.StartCoroutine(Login(planner));
        Assert.Equal(3, PlayerLoop.Run());
        Assert.Empty(faults);
        Assert.Null(planner.User);
        Assert.False(string.IsNullOrEmpty(planner.Error));
    }

    const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    static IEnumerator Login(Planner planner)
    {
        try
        {
            yield return new WaitForSeconds(2f);
            while (planner.Busy) yield return null;
            Assert.NotEqual(default(Rect), (Rect)typeof(Planner).GetField("loginUserRect", Private).GetValue(planner));
            typeof(Planner).GetField("username", Private).SetValue(planner, "surgeon");
            typeof(Planner).GetField("password", Private).SetValue(planner, "secret");
            yield return null;
            Assert.True(string.IsNullOrEmpty(planner.Error));
            // Return in the focused login field signs in.
            Event.current = new Event { type = EventType.KeyDown, keyCode = KeyCode.Return };
            typeof(Planner).GetMethod("OnGUI", Private).Invoke(planner, null);
        }
        finally { Application.Quit(3); }
    }

    [Fact]
    public void EngineeringSelfCheckWritesOk()
    {
        string verdict = Path.Combine(Home, "engineering.txt");
        Directory.CreateDirectory(Home);
        Assert.Equal(0, Start("--run-engineering-tests", verdict));
        Assert.Equal("ok", File.ReadAllText(verdict));
    }

    [Fact]
    public void CtOrientationSelfCheckWritesItsVerdict()
    {
        string verdict = Path.Combine(Home, "ct.txt");
        Directory.CreateDirectory(Home);
        int code = Start("--run-ct-orientation-test", verdict);
        Assert.Equal(File.ReadAllText(verdict) == "ok" ? 0 : 1, code);
    }

    [Fact]
    public void TestFolderWritesAReport()
    {
        string folder = Path.Combine(Home, "selftest");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "demo-data.json"), "{\"engineer\":{\"username\":\"e\",\"password\":\"p\"},\"surgeon\":{\"username\":\"s\",\"password\":\"p\"},\"server\":\"http://127.0.0.1:9\"}");
        Assert.Equal(1, Start("--test", folder));
        var report = JsonUtility.FromJson<Report>(File.ReadAllText(Path.Combine(folder, "test-report.json")));
        Assert.False(report.passed);
        Assert.NotEmpty(report.errors);
    }

    [Serializable] class Report { public bool passed; public string[] errors; }
}
