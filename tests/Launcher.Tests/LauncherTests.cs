/*
 * Runs the built launcher under mono against a fresh temporary folder per test and checks its exit
 * codes and the files it leaves under the versioned data root. Run points XDG_DATA_HOME and
 * ORTHOROOM_LOCAL_ROOT into that folder, and Call reaches private static methods of
 * StandaloneLauncher by reflection. The update test starts a separate UpdateServer process on a
 * free loopback port, downloads through the launcher's own methods, then checks the hash and the
 * install. Dispose deletes the folder.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;

// Each start job runs the built launcher as `mono OrthoRoom-CT-Windows.exe ...` with its folders in a temporary place.
public class LauncherTests : IDisposable
{
    /// <summary>
    /// Folder of the test assembly; Start runs the launcher and UpdateServer executables from here.
    /// </summary>
    static readonly string Bin = Path.GetDirectoryName(typeof(LauncherTests).Assembly.Location);
    readonly string temp = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Where the tests look for the launcher's unpacked files: data/OrthoRoom/CT-&lt;version&gt;
    /// under the XDG_DATA_HOME that Run sets.
    /// </summary>
    string Root => Path.Combine(temp, "data", "OrthoRoom", "CT-" + StandaloneLauncher.CurrentVersion);

    public LauncherTests() => Directory.CreateDirectory(temp);

    /// <summary>
    /// Any failure to delete is swallowed so cleanup never fails a test.
    /// </summary>
    public void Dispose() { try { Directory.Delete(temp, true); } catch { } }

    /// <summary>
    /// The executable path is quoted so spaces survive; when output is redirected, the caller reads
    /// it.
    /// </summary>
    static Process Start(string exe, string args, bool output = false) =>
        Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, exe) + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = output });

    int Run(params string[] args)
    {
        // Set on the test process itself, so the launcher child inherits them.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(temp, "data"));
        Environment.SetEnvironmentVariable("ORTHOROOM_LOCAL_ROOT", Path.Combine(temp, "local"));
        using (Process launcher = Start("OrthoRoom-CT-Windows.exe", string.Join(" ", args.Select(a => "\"" + a + "\""))))
        {
            launcher.WaitForExit();
            return launcher.ExitCode;
        }
    }

    static object Call(string name, params object[] args) =>
        typeof(StandaloneLauncher).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

    [Fact]
    public void SplashPreviewWritesPng()
    {
        string png = Path.Combine(temp, "splash.png");
        Assert.Equal(0, Run("--splash-preview", png));
        using (Image image = Image.FromFile(png))
        {
            Assert.Equal(ImageFormat.Png, image.RawFormat);
            Assert.Equal(new Size(420, 320), image.Size);
        }
    }

    [Fact]
    public void VerifyUnpacksOnceAndKeepsIt()
    {
        Assert.Equal(0, Run("--verify"));
        Assert.True(File.Exists(Path.Combine(Root, ".installed")) && File.Exists(Path.Combine(Root, "Runtime", "python.exe")));
        File.WriteAllText(Path.Combine(Root, "launch.pyc"), "kept");
        Assert.Equal(0, Run("--verify"));
        Assert.Equal("kept", File.ReadAllText(Path.Combine(Root, "launch.pyc")));
    }

    [Fact]
    public void CheckHandsItsCommandToTheRuntime() => Assert.Equal(0, Run("--check"));

    [Fact]
    public void UnknownArgumentFailsAndRecordsIt()
    {
        Assert.Equal(1, Run("--nonsense"));
        Assert.True(File.Exists(Path.Combine(Root, "startup-error.txt")));
    }

    [Fact]
    public void ChunkedUpdatePassesItsShaAndAWrongShaIsRefused()
    {
        string fresh = Path.Combine(temp, "fresh.exe"), self = Path.Combine(temp, "self.exe"), local = Path.Combine(temp, "download.exe");
        byte[] bytes = new byte[10000];
        new Random(1).NextBytes(bytes);
        File.WriteAllBytes(fresh, bytes);
        File.WriteAllText(self, "old");
        // Port 0 lets the OS pick a free port; the listener stops at once so the server can bind
        // that port.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        using (Process server = Start("UpdateServer.exe", url.Substring(17) + " \"" + fresh + "\" 9.0.0 4096", true))
        using (WebClient web = new WebClient())
            try
            {
                // Blocks until the server prints its first line, taken as ready; the text is
                // discarded.
                server.StandardOutput.ReadLine();
                string manifest = web.DownloadString(url + "/api/update/manifest"), sha = (string)Call("JsonValue", manifest, "sha256");
                File.WriteAllBytes(local, (byte[])Call("DownloadUpdate", web, url, manifest, (Action<string>)delegate { }, "9.0.0"));
                Assert.Equal(sha, (string)Call("FileSha", local));
                // 9.0.0 counts as newer, while the launcher's own version does not.
                Assert.True((bool)Call("IsNewer", "9.0.0") && !(bool)Call("IsNewer", StandaloneLauncher.CurrentVersion));
                Assert.True((bool)Call("ValidUpdate", "9.0.0", sha, false, self));
                // Replacing the first hex digit keeps the length but changes the hash, which must
                // be refused.
                Assert.False((bool)Call("ValidUpdate", "9.0.0", sha.Substring(1) + "X", false, self));
                // InstallOver returns the path it installed to, here self, which then holds
                // exactly the served bytes.
                Assert.Equal(self, Call("InstallOver", self, local, Path.Combine(temp, "local")));
                Assert.Equal(bytes, File.ReadAllBytes(self));
            }
            finally { server.Kill(); }
    }
}
