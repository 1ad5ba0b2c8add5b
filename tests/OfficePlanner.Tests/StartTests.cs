/*
 * Exercises the client's start modes, either by spawning OrthoRoom.exe under mono with
 * XDG_DATA_HOME set to Home, or in-process through Drive. Drive adds a Planner, runs a script
 * coroutine once the login screen is idle, and turns PlayerLoop.Run's frames until the script's
 * wrapper quits with code 3. Exceptions logged meanwhile fail the test. Send feeds single
 * synthetic events straight into the private OnGUI, and private members are read and set by
 * reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using OfficePlanner;
using UnityEngine;
using Xunit;

// Test classes share the engine stand-in's scene, Lang and XDG_DATA_HOME: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The client's start modes, through OrthoRoom.exe or the Planner component as the start program joins them.
public class StartTests
{
    /// <summary>
    /// One folder per test run, shared by every test in the class.
    /// </summary>
    static readonly string Home = Path.Combine(Path.GetTempPath(), "orthoroom-start-" + Guid.NewGuid().ToString("N"));

    static int Start(params string[] args)
    {
        // Arguments are joined unquoted.
        var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Path.GetDirectoryName(typeof(StartTests).Assembly.Location), "OrthoRoom.exe") + "\" " + string.Join(" ", args)) { UseShellExecute = false, RedirectStandardOutput = true };
        info.EnvironmentVariables["XDG_DATA_HOME"] = Home;
        using (var process = Process.Start(info))
        {
            // Output is drained before waiting so a full pipe cannot stall the child; the run gets
            // 120 seconds.
            process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120000));
            return process.ExitCode;
        }
    }

    [Fact]
    public void WithoutArgumentsTheLoginScreenRunsAndALoginEndsInTheCommandError()
    {
        // A login attempt must leave User null and set Error.
        var planner = Drive(Login);
        Assert.Null(planner.User);
        Assert.False(string.IsNullOrEmpty(planner.Error));
    }

    [Fact]
    public void FocusStaysInTheUserNameFieldWhileANameIsTyped()
    {
        Drive(TypeUserName);
    }

    [Fact]
    public void TheSignedOutLanguageMenuSwitchesTheLanguage()
    {
        // Language lives in Lang and in PlayerPrefs, so both go back to Russian whatever the
        // script did.
        try { Drive(PickLanguage); }
        finally { Lang.Use("ru-RU"); PlayerPrefs.SetString("planner.language", "ru-RU"); }
    }

    const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    static object Get(Planner planner, string name)
    {
        var field = typeof(Planner).GetField(name, Private);
        // Tries a private field first, then a private property of the same name.
        return field != null ? field.GetValue(planner) : typeof(Planner).GetProperty(name, Private).GetValue(planner);
    }

    static void Set(Planner planner, string name, object value) { typeof(Planner).GetField(name, Private).SetValue(planner, value); }

    /// <summary>Sends one event through the Planner's OnGUI, between the frames' own passes.</summary>
    static void Send(Planner planner, EventType type, Vector2 at = default(Vector2), KeyCode key = KeyCode.None)
    {
        // OnGUI reads Event.current, so the event is installed before the call.
        Event.current = new Event { type = type, mousePosition = at, keyCode = key };
        typeof(Planner).GetMethod("OnGUI", Private).Invoke(planner, null);
    }

    /// <summary>Runs the start program's frames with one Planner and the script, begun on the login screen; an assert that fails in the script fails the test.</summary>
    static Planner Drive(Func<Planner, IEnumerator> script)
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Home);
        var faults = new List<string>();
        // Only Exception entries are kept; they are checked after the loop ends.
        Application.LogCallback log = (text, stack, type) => { if (type == LogType.Exception) faults.Add(text); };
        Application.logMessageReceived += log;
        var planner = new GameObject("Planner").AddComponent<Planner>();
        planner.StartCoroutine(OnLoginScreen(planner, script(planner)));
        // 3 comes only from OnLoginScreen's Quit, so any other code means the frames ended some
        // other way.
        try { Assert.Equal(3, PlayerLoop.Run()); }
        finally { Application.logMessageReceived -= log; UnityEngine.Object.Destroy(planner.gameObject); }
        // Joined so a failure message shows every logged exception.
        Assert.Equal("", string.Join("\n", faults));
        return planner;
    }

    static IEnumerator OnLoginScreen(Planner planner, IEnumerator script)
    {
        try
        {
            // Waits for the login screen to settle, then steps the script by hand so its yields
            // become this coroutine's. The finally quits with 3 even when an assert throws, so the
            // loop always ends.
            yield return new WaitForSeconds(2f);
            while (planner.Busy) yield return null;
            while (script.MoveNext()) yield return script.Current;
        }
        finally { Application.Quit(3); }
    }

    static IEnumerator Login(Planner planner)
    {
        // A non-empty rect shows the login form has been drawn.
        Assert.NotEqual(default(Rect), (Rect)Get(planner, "loginUserRect"));
        Set(planner, "username", "surgeon");
        Set(planner, "password", "secret");
        // One frame for the form to take the new values before Return is sent.
        yield return null;
        Assert.True(string.IsNullOrEmpty(planner.Error));
        // Return in the focused login field signs in.
        Send(planner, EventType.KeyDown, key: KeyCode.Return);
    }

    static IEnumerator TypeUserName(Planner planner)
    {
        Assert.Equal("username", GUI.GetNameOfFocusedControl());
        foreach (string typed in new[] { "s", "su", "sur" })
        {
            Set(planner, "username", typed);
            yield return null;
            Assert.Equal("username", GUI.GetNameOfFocusedControl());
        }
    }

    static IEnumerator PickLanguage(Planner planner)
    {
        // Any language other than the current one.
        string other = Array.Find(Lang.Names, name => name != Lang.Name);
        // The language button stands left of the quit button, as DrawLogin places them.
        MethodInfo width = typeof(Planner).GetMethod("IconButtonWidth", Private);
        float quit = (float)width.Invoke(planner, new[] { "quit", Get(planner, "ghostStyle"), 212f });
        float button = (float)width.Invoke(planner, new[] { Lang.Name, Get(planner, "ghostStyle"), 120f });
        // x is W minus the quit width, a 24-unit gap and half the language button, which is the
        // centre of the language button.
        Send(planner, EventType.MouseUp, new Vector2((float)Get(planner, "W") - quit - 24f - button / 2, 40f));
        yield return null;
        var menu = (Rect)Get(planner, "popupRect");
        // The 0.5 aims at the middle of the target language's row.
        float row = ((List<string>)Get(planner, "popupShown")).IndexOf(other) + 0.5f;
        // The menu row's y is the menu top, 8, PopupTop, then row times PopupRow. The language
        // changes on MouseDown with no frame between.
        Send(planner, EventType.MouseDown, new Vector2(menu.center.x, menu.y + 8f + (float)Get(planner, "PopupTop") + row * (float)typeof(Planner).GetField("PopupRow", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)));
        Assert.Equal(other, Lang.Name);
    }

    [Fact]
    public void TheColourPickersHueMovesOnAGrey()
    {
        Drive(MoveHueOnGrey);
    }

    static IEnumerator MoveHueOnGrey(Planner planner)
    {
        Set(planner, "appearanceOpen", true);
        Action<Color> apply = color => { };
        // Grey has no saturation, so its hue cannot carry the picker's hue.
        typeof(Planner).GetMethod("OpenPicker", Private).Invoke(planner, new object[] { "colour", new Color(0.5f, 0.5f, 0.5f), apply });
        Set(planner, "pickerHue", 0.4f);
        yield return null;
        // The hue set by hand must survive a frame with the picker open on grey.
        Assert.Equal(0.4f, (float)Get(planner, "pickerHue"));
    }

    [Fact]
    public void AFieldInAScaledGroupAnchorsItsPopupInGuiUnits()
    {
        var planner = new GameObject("Planner").AddComponent<Planner>();
        // With the GUI scaled by 2 and a group at (10,20), ToTop adds the group offset unscaled:
        // (1,2) becomes (11,22).
        GUI.matrix = Matrix4x4.Scale(new Vector3(2, 2, 1));
        try
        {
            typeof(Planner).GetMethod("MeasureGui", Private).Invoke(planner, null);
            GUI.BeginGroup(new Rect(10, 20, 100, 100));
            var anchor = (Rect)typeof(Planner).GetMethod("ToTop", Private).Invoke(planner, new object[] { new Rect(1, 2, 3, 4) });
            GUI.EndGroup();
            Assert.Equal(new Rect(11, 22, 3, 4), anchor);
        }
        finally { GUI.matrix = Matrix4x4.identity; }
    }

    [Fact]
    public void EngineeringSelfCheckWritesOk()
    {
        string verdict = Path.Combine(Home, "engineering.txt");
        Directory.CreateDirectory(Home);
        Assert.Equal(0, Start("--run-engineering-tests", verdict));
        // The self-check writes "ok" to the given file and exits 0.
        Assert.Equal("ok", File.ReadAllText(verdict));
    }

    [Fact]
    public void CtOrientationSelfCheckWritesItsVerdict()
    {
        string verdict = Path.Combine(Home, "ct.txt");
        Directory.CreateDirectory(Home);
        int code = Start("--run-ct-orientation-test", verdict);
        // The verdict may fail, but the exit code must agree with it: 0 for "ok", 1 otherwise.
        Assert.Equal(File.ReadAllText(verdict) == "ok" ? 0 : 1, code);
    }

    [Fact]
    public void TestFolderWritesAReport()
    {
        string folder = Path.Combine(Home, "selftest");
        Directory.CreateDirectory(folder);
        // Accounts and a loopback server address, with the run expected to end in exit code 1 and
        // a failed report listing errors.
        File.WriteAllText(Path.Combine(folder, "demo-data.json"), "{\"engineer\":{\"username\":\"e\",\"password\":\"p\"},\"surgeon\":{\"username\":\"s\",\"password\":\"p\"},\"server\":\"http://127.0.0.1:9\"}");
        Assert.Equal(1, Start("--test", folder));
        var report = JsonUtility.FromJson<Report>(File.ReadAllText(Path.Combine(folder, "test-report.json")));
        Assert.False(report.passed);
        Assert.NotEmpty(report.errors);
    }

    /// <summary>
    /// Mirrors the two report fields read back; JsonUtility needs the attribute and public fields.
    /// </summary>
    [Serializable] class Report { public bool passed; public string[] errors; }
}
