/*
 * Starts the bundled application in three stages. It may first update itself from a server named
 * in server-url.txt, then, under a named mutex, unpack an embedded payload.zip into a per-version
 * folder, and finally run the unpacked runtime with a command and wait for it to exit. With no
 * arguments, Main shows the splash and runs Launch on a worker thread that feeds status text to
 * it; with arguments, Launch runs directly, except for the preview switch, which renders one
 * splash frame to a PNG. A successful update starts the new executable with a marker environment
 * variable, which stops it from updating again and makes it replace an older parent launcher.
 * Failures are written to text files under the local data folder.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

internal static class StandaloneLauncher
{
    /// <summary>
    /// Chooses the unpack folder and the mutex name, and is compared against update and parent
    /// versions; changing it moves the install folder.
    /// </summary>
    internal const string CurrentVersion = "2.7.1";

    /// <summary>
    /// The layout must match the native basic-information block, so that NtQueryInformationProcess
    /// with class 0 fills InheritedFromUniqueProcessId, which is read as the parent process id.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct ProcessBasicInformation
    {
        public IntPtr ExitStatus;
        public IntPtr PebBaseAddress;
        public IntPtr AffinityMask;
        public IntPtr BasePriority;
        public IntPtr UniqueProcessId;
        public IntPtr InheritedFromUniqueProcessId;
    }

    [DllImport("ntdll.dll")] private static extern int NtQueryInformationProcess(IntPtr process, int informationClass, ref ProcessBasicInformation information, int length, out int returned);
    [DllImport("user32.dll")] private static extern bool SetForegroundWindow(IntPtr window);
    [DllImport("user32.dll")] private static extern bool ShowWindow(IntPtr window, int command);

    /// <summary>
    /// A regex lookup, not a JSON parser: it returns the first string value for the key anywhere in
    /// the text, nested objects included. An escaped quote ends the match early, and a missing key
    /// gives "".
    /// </summary>
    private static string JsonValue(string json, string name)
    {
        Match match = Regex.Match(json, "\\\"" + Regex.Escape(name) + "\\\"\\s*:\\s*\\\"([^\\\"]*)\\\"");
        return match.Success ? match.Groups[1].Value : "";
    }

    /// <summary>
    /// Matches only unsigned digit runs; a missing key, a non-numeric value or one that overflows
    /// long yields 0, which DownloadUpdate rejects as a count.
    /// </summary>
    private static long JsonNumber(string json, string name)
    {
        Match match = Regex.Match(json, "\\\"" + Regex.Escape(name) + "\\\"\\s*:\\s*(\\d+)");
        long value;
        return match.Success && long.TryParse(match.Groups[1].Value, out value) ? value : 0;
    }

    /// <summary>
    /// Accepts absolute https addresses, and http only when the host is localhost or a loopback IP
    /// literal (brackets are stripped for IPv6); any address carrying user info is refused.
    /// </summary>
    private static bool TrustedUpdateUri(Uri address)
    {
        if (address == null || !address.IsAbsoluteUri || !String.IsNullOrEmpty(address.UserInfo)) return false;
        IPAddress ip;
        bool loopback = address.Host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || IPAddress.TryParse(address.Host.Trim('[', ']'), out ip) && IPAddress.IsLoopback(ip);
        if (address.Scheme == "https") return true;
        if (address.Scheme == "http") return loopback;
        return false;
    }

    private sealed class TimedWebClient : WebClient
    {
        public int Timeout = 30000;
        /// <summary>
        /// Every request made by this client passes the address check. Automatic redirects are
        /// turned off, and the timeout applies both to the request and to reading the response
        /// stream.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            if (!TrustedUpdateUri(address)) throw new InvalidOperationException("Обновления требуют HTTPS.");
            WebRequest request = base.GetWebRequest(address);
            if (request != null) request.Timeout = Timeout;
            HttpWebRequest web = request as HttpWebRequest;
            if (web != null) { web.ReadWriteTimeout = Timeout; web.AllowAutoRedirect = false; }
            return request;
        }
    }

    /// <summary>
    /// Matches only a literal true after the key; false, a quoted "true" or a missing key all give
    /// false.
    /// </summary>
    private static bool JsonTrue(string json, string name)
    {
        return Regex.IsMatch(json, "\\\"" + Regex.Escape(name) + "\\\"\\s*:\\s*true");
    }

    /// <summary>
    /// Returns uppercase hex with the dashes removed, compared case-insensitively against manifest
    /// hashes.
    /// </summary>
    private static string FileSha(string path)
    {
        using (SHA256 sha = SHA256.Create()) using (FileStream source = File.OpenRead(path))
            return BitConverter.ToString(sha.ComputeHash(source)).Replace("-", "");
    }

    /// <summary>
    /// In any mode other than chunked, the whole file comes from one request. Chunked mode fetches
    /// chunks 0 to chunks−1 in order, each with up to 4 attempts; after each failed attempt it
    /// sleeps 0.7, 1.4, 2.1 and 2.8 s. It XORs every byte with 165 and appends the result, and the
    /// total must equal the declared byte count exactly.
    /// </summary>
    private static byte[] DownloadUpdate(WebClient web, string server, string manifest, Action<string> status, string version)
    {
        if (JsonValue(manifest, "download_mode") != "chunked") return web.DownloadData(server + "/api/update/download");
        long chunks = JsonNumber(manifest, "chunks"), length = JsonNumber(manifest, "bytes");
        // Allows 1 to 10000 chunks and 1 byte to 1 GiB, which also keeps the int cast for the
        // stream capacity in range.
        if (chunks < 1 || chunks > 10000 || length < 1 || length > 1073741824) throw new Exception("Некорректный манифест обновления.");
        using (MemoryStream file = new MemoryStream((int)length))
        {
            for (int index = 0; index < chunks; index++)
            {
                byte[] data = null; Exception last = null;
                for (int attempt = 0; attempt < 4; attempt++)
                {
                    try { data = web.DownloadData(server + "/api/update/chunk/" + index); break; }
                    catch (Exception e) { last = e; Thread.Sleep(700 * (attempt + 1)); }
                }
                if (data == null) throw new Exception("Не удалось получить часть обновления " + (index + 1) + ".", last);
                // Reports progress on every 8th chunk; for example, index 40 of 100 chunks shows
                // 40%.
                if (index % 8 == 0) status("Скачиваю версию " + version + ": " + (100 * index / chunks) + "%");
                for (int i = 0; i < data.Length; i++) data[i] ^= 165;
                // Checked before writing, so an oversized chunk aborts before the buffer grows
                // past the declared length.
                if (file.Length + data.Length > length) throw new Exception("Обновление больше заявленного размера.");
                file.Write(data, 0, data.Length);
            }
            if (file.Length != length) throw new Exception("Обновление получено не полностью.");
            return file.ToArray();
        }
    }

    /// <summary>
    /// Both strings must parse as Version, so a candidate that does not parse is never newer.
    /// </summary>
    private static bool IsNewer(string candidate)
    {
        Version fresh, current;
        return Version.TryParse(candidate, out fresh) && Version.TryParse(CurrentVersion, out current) && fresh > current;
    }

    /// <summary>
    /// Returns true once an installer is in place, and also started when launch is true. It returns
    /// false when no update applies or anything fails, and any exception's text is saved to
    /// update-error.txt. A verified installer already staged under dataRoot/Updates is preferred;
    /// otherwise the server manifest decides, and the download is cached under
    /// localRoot/Updates/&lt;version&gt;.
    /// </summary>
    private static bool TryAutoUpdate(string localRoot, string dataRoot, Action<string> status, bool launch = true)
    {
        // A process started by an earlier update skips the check, so an update cannot restart
        // itself in a loop.
        if (Environment.GetEnvironmentVariable("ORTHOROOM_UPDATE_REDIRECTED") == "1") return false;
        string self = Process.GetCurrentProcess().MainModule.FileName;
        // Removes the timestamped .old copies left next to this executable by an earlier
        // InstallOver.
        CleanOldCopies(self);
        try
        {
            string version = null, hash = null, installer = null;
            string pending = Path.Combine(dataRoot, "Updates", "manifest.json");
            string pendingExe = Path.Combine(dataRoot, "Updates", "OrthoRoom-CT-Windows.exe");
            if (File.Exists(pending) && File.Exists(pendingExe))
            {
                string saved = File.ReadAllText(pending);
                string savedVersion = JsonValue(saved, "version"), savedHash = JsonValue(saved, "sha256");
                // The staged file is used only if its manifest says available, passes ValidUpdate,
                // and the file's hash matches the saved hash.
                if (JsonTrue(saved, "available") && ValidUpdate(savedVersion, savedHash, JsonTrue(saved, "force"), self) && FileSha(pendingExe).Equals(savedHash, StringComparison.OrdinalIgnoreCase))
                {
                    version = savedVersion; hash = savedHash; installer = pendingExe;
                }
            }
            if (installer == null)
            {
                string urlFile = Path.Combine(localRoot, "server-url.txt");
                // Without the URL file no update check happens.
                if (!File.Exists(urlFile)) return false;
                string server = File.ReadAllText(urlFile).Trim().TrimEnd('/');
                Uri address;
                if (!Uri.TryCreate(server, UriKind.Absolute, out address) || !TrustedUpdateUri(address)) return false;
                // Sets the process-wide protocol to TLS 1.2 before any request is made.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                using (TimedWebClient web = new TimedWebClient { Timeout = 5000 })
                {
                    string manifest;
                    // A network error while fetching the manifest skips the update without
                    // logging; other exceptions reach the outer catch and are written to
                    // update-error.txt.
                    try { manifest = web.DownloadString(server + "/api/update/manifest"); }
                    catch (WebException) { return false; }
                    version = JsonValue(manifest, "version"); hash = JsonValue(manifest, "sha256");
                    if (!JsonTrue(manifest, "available") || !ValidUpdate(version, hash, JsonTrue(manifest, "force"), self)) return false;
                    string folder = Path.Combine(localRoot, "Updates", version);
                    Directory.CreateDirectory(folder);
                    string local = Path.Combine(folder, "OrthoRoom-CT-Windows.exe");
                    // Reuses a cached download whose hash already matches, so repeated starts do
                    // not fetch it again.
                    if (!File.Exists(local) || !FileSha(local).Equals(hash, StringComparison.OrdinalIgnoreCase))
                    {
                        status("Скачиваю версию " + version + "…");
                        // The 5-second timeout covers only the manifest; the payload download gets
                        // 30 s per request.
                        web.Timeout = 30000;
                        byte[] data = DownloadUpdate(web, server, manifest, status, version);
                        byte[] digest;
                        using (SHA256 sha = SHA256.Create()) digest = sha.ComputeHash(data);
                        string gotHash = BitConverter.ToString(digest).Replace("-", "");
                        if (!gotHash.Equals(hash, StringComparison.OrdinalIgnoreCase)) throw new Exception("Контрольная сумма обновления не совпала.");
                        // Written to a .part file and moved to the final name only after the hash
                        // check, so an interrupted write never leaves a partial file under that
                        // name.
                        File.WriteAllBytes(local + ".part", data);
                        if (File.Exists(local)) File.Delete(local);
                        File.Move(local + ".part", local);
                    }
                    installer = local;
                }
            }
            status("Ставлю версию " + version + "…");
            // Gets the path to run: the replaced launcher, or the installer itself when replacing
            // is skipped or fails.
            string target = InstallOver(self, installer, localRoot);
            try { File.Delete(Path.Combine(localRoot, "update-error.txt")); } catch { }
            if (launch)
            {
            ProcessStartInfo startInfo = new ProcessStartInfo(target)
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(target)
            };
            // Marks the child process so that it skips TryAutoUpdate and, in Main, runs
            // AdoptOldLauncher.
            startInfo.EnvironmentVariables["ORTHOROOM_UPDATE_REDIRECTED"] = "1";
            Process.Start(startInfo);
            }
            return true;
        }
        catch (Exception e)
        {
            try
            {
                Directory.CreateDirectory(localRoot);
                File.WriteAllText(Path.Combine(localRoot, "update-error.txt"), e.ToString());
            }
            catch
            {
            }
            return false;
        }
    }

    /// <summary>
    /// Requires an x.y.z version and a 64-hex-digit hash. The version must be newer unless force is
    /// set. A hash equal to the running file's is refused, so a forced update cannot reinstall the
    /// same file; a failure to hash the running file is ignored.
    /// </summary>
    private static bool ValidUpdate(string version, string hash, bool force, string self)
    {
        if (!Regex.IsMatch(version ?? "", "^\\d+\\.\\d+\\.\\d+$") || !Regex.IsMatch(hash ?? "", "^[A-Fa-f0-9]{64}$")) return false;
        if (!IsNewer(version) && !force) return false;
        try { if (FileSha(self).Equals(hash, StringComparison.OrdinalIgnoreCase)) return false; } catch { }
        return true;
    }

    /// <summary>
    /// Identical paths need no work. A launcher located under localRoot is left in place, and the
    /// fresh file runs from where it is. Otherwise the current file is renamed to a timestamped
    /// .old and the fresh one is copied to its name; a failed copy renames the old file back, and
    /// any failure falls back to running the fresh file.
    /// </summary>
    private static string InstallOver(string self, string fresh, string localRoot)
    {
        string selfFull = Path.GetFullPath(self);
        if (String.Equals(selfFull, Path.GetFullPath(fresh), StringComparison.OrdinalIgnoreCase)) return self;
        if (selfFull.StartsWith(Path.GetFullPath(localRoot) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) return fresh;
        string old = self + "." + DateTime.Now.ToString("yyyyMMddHHmmss") + ".old";
        try
        {
            File.Move(self, old);
            try { File.Copy(fresh, self); } catch { File.Move(old, self); throw; }
            return self;
        }
        catch { return fresh; }
    }

    private static void CleanOldCopies(string self)
    {
        try
        {
            // The pattern, such as Name.exe.*.old, matches the copies InstallOver creates; files
            // that cannot be deleted stay and are retried on the next start.
            foreach (string old in Directory.GetFiles(Path.GetDirectoryName(self), Path.GetFileName(self) + ".*.old"))
                try { File.Delete(old); } catch { }
        }
        catch { }
    }

    /// <summary>
    /// Runs in a process started by an update. If the parent is another launcher executable
    /// (matching name prefix and .exe) at a different path with a lower or unreadable product
    /// version, it overwrites the parent with this executable through InstallOver. Any error
    /// abandons the step.
    /// </summary>
    private static void AdoptOldLauncher()
    {
        try
        {
            string self = Process.GetCurrentProcess().MainModule.FileName;
            string localEnv = Environment.GetEnvironmentVariable("ORTHOROOM_LOCAL_ROOT");
            string localRoot = String.IsNullOrEmpty(localEnv) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OrthoRoom") : localEnv;
            ProcessBasicInformation pbi = new ProcessBasicInformation();
            int returned;
            // A nonzero status means the query failed, and the step is abandoned.
            if (NtQueryInformationProcess(Process.GetCurrentProcess().Handle, 0, ref pbi, Marshal.SizeOf(pbi), out returned) != 0) return;
            string parentPath;
            using (Process parent = Process.GetProcessById(pbi.InheritedFromUniqueProcessId.ToInt32())) parentPath = parent.MainModule.FileName;
            if (!Path.GetFileName(parentPath).StartsWith("OrthoRoom-CT-Windows", StringComparison.OrdinalIgnoreCase) || !parentPath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) return;
            if (String.Equals(Path.GetFullPath(parentPath), Path.GetFullPath(self), StringComparison.OrdinalIgnoreCase)) return;
            Version ownVersion = new Version(CurrentVersion);
            // Takes only the leading x.y.z of the product version; if it is missing or does not
            // parse, the parent counts as older.
            Match match = Regex.Match(FileVersionInfo.GetVersionInfo(parentPath).ProductVersion ?? "", "^(\\d+\\.\\d+\\.\\d+)");
            Version parentVersion;
            if (match.Success && Version.TryParse(match.Groups[1].Value, out parentVersion) && parentVersion >= ownVersion) return;
            InstallOver(parentPath, self, localRoot);
        }
        catch { }
    }

    [STAThread]
    static int Main(string[] args)
    {
        // Runs before arguments are looked at, so the parent launcher is replaced whichever
        // command was given.
        if (Environment.GetEnvironmentVariable("ORTHOROOM_UPDATE_REDIRECTED") == "1") AdoptOldLauncher();
        if (args.Length == 0) return WithSplash(args);
        if (args[0] == "--splash-preview" && args.Length > 1)
        {
            using (Splash splash = new Splash())
            using (Bitmap image = new Bitmap(420, 320))
            {
                // A fixed time of 0.75 s and fixed sample text make the preview image the same on
                // every run.
                using (Graphics graphics = Graphics.FromImage(image)) splash.PaintFrame(graphics, 0.75f, "Распаковываю программу — это до минуты…");
                image.Save(args[1], System.Drawing.Imaging.ImageFormat.Png);
            }
            return 0;
        }
        // With no splash, status text is discarded; errors are logged and give exit code 1.
        try { return Launch(args, delegate(string text) { }); }
        catch (Exception error) { RecordError(error); return 1; }
    }

    /// <summary>
    /// The unpack folder is per version, so different versions never share extracted files.
    /// </summary>
    private static string Root
    {
        get
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OrthoRoom", "CT-" + CurrentVersion);
        }
    }

    private static void RecordError(Exception error)
    {
        try
        {
            Directory.CreateDirectory(Root);
            File.WriteAllText(Path.Combine(Root, "startup-error.txt"), error.ToString());
        }
        catch { }
    }

    /// <summary>
    /// Launch returns this when an update took over; WithSplash turns it into exit code 0.
    /// </summary>
    private const int HandedToUpdate = 3;

    /// <summary>
    /// Launch runs on a background thread that starts only once the splash is shown, so SetStatus
    /// and Finish find a handle. Application.Run returns after Finish's fade closes the form; only
    /// then is a failure logged and shown in a message box.
    /// </summary>
    private static int WithSplash(string[] args)
    {
        Application.EnableVisualStyles();
        Splash splash = new Splash();
        int result = 1;
        Exception failure = null;
        DateTime started = DateTime.Now;
        Thread worker = new Thread(delegate()
        {
            try { result = Launch(args, splash.SetStatus); }
            catch (Exception error) { failure = error; result = 1; }
            if (failure == null && result == 0)
            {
                splash.SetStatus("Открываю окно программы…");
                // Only after a successful launch: it waits up to 60 s for the app window, keeping
                // the splash up until the window appears.
                WaitForWindow(started, TimeSpan.FromSeconds(60));
            }
            splash.Finish();
        }) { IsBackground = true };
        splash.Shown += delegate { worker.Start(); };
        Application.Run(splash);
        if (failure != null)
        {
            RecordError(failure);
            MessageBox.Show(failure.Message, "ORTHO / ROOM — ошибка запуска", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
        return result == HandedToUpdate ? 0 : result;
    }

    /// <summary>
    /// Polls every 200 ms for a process of that name that started no earlier than 2 s before launch
    /// and has a main window. After a 300 ms pause that window is restored (show command 9) and
    /// brought to the front. Errors reading other processes are skipped, each Process is disposed,
    /// and it gives up silently at the deadline.
    /// </summary>
    private static void WaitForWindow(DateTime started, TimeSpan limit)
    {
        DateTime deadline = DateTime.Now + limit;
        while (DateTime.Now < deadline)
        {
            foreach (Process process in Process.GetProcessesByName("OrthoRoom"))
            {
                try
                {
                    if (process.StartTime >= started.AddSeconds(-2) && process.MainWindowHandle != IntPtr.Zero)
                    {
                        Thread.Sleep(300);
                        ShowWindow(process.MainWindowHandle, 9);
                        SetForegroundWindow(process.MainWindowHandle);
                        return;
                    }
                }
                catch { }
                finally { process.Dispose(); }
            }
            Thread.Sleep(200);
        }
    }

    /// <summary>
    /// Maps the optional switch to a command for the runtime, with desktop as the default. It then
    /// updates (desktop only), unpacks if needed, and runs the app, throwing with the app's output
    /// on a nonzero exit. It returns 0, 2 when test-update installed nothing, or HandedToUpdate.
    /// </summary>
    private static int Launch(string[] args, Action<string> status)
    {
        string localEnv = Environment.GetEnvironmentVariable("ORTHOROOM_LOCAL_ROOT");
        string localRoot = String.IsNullOrEmpty(localEnv) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OrthoRoom") : localEnv;
        string root = Root;
        // The data folder name does not depend on CurrentVersion, so data stays in one place
        // across updates.
        string dataRoot = Path.Combine(localRoot, "CT-0.4.0", "Data");
        string command = "desktop";
        if (args.Length > 0)
        {
            switch (args[0])
            {
                case "--check": command = "check"; break;
                case "--stop": command = "stop"; break;
                case "--web": command = "web"; break;
                case "--verify": command = "verify"; break;
                case "--test-update": command = "test-update"; break;
                default: throw new Exception("Неизвестный параметр запуска.");
            }
        }
        status("Проверяю обновления…");
        if (command == "desktop" && TryAutoUpdate(localRoot, dataRoot, status)) return HandedToUpdate;
        // Runs the update path without starting the installed result.
        if (command == "test-update") { if (!TryAutoUpdate(localRoot, dataRoot, status, false)) return 2; return 0; }
        // Named per version with the dots removed (2.7.1 becomes 271), so concurrent starts of one
        // version unpack only once, while other versions use different mutexes.
        using (Mutex mutex = new Mutex(false, "Local\\OrthoRoomStandaloneExtract" + CurrentVersion.Replace(".", "")))
        {
            bool locked = false;
            try { locked = mutex.WaitOne(TimeSpan.FromMinutes(2)); }
            catch (AbandonedMutexException) { locked = true; }
            if (!locked) throw new Exception("Другой экземпляр ещё распаковывает приложение. Повторите запуск через минуту.");
            try
            {
                // The module version id identifies this build, so a rebuilt executable extracts
                // again even with the same CurrentVersion. The marker is written only after every
                // entry is extracted, so an interrupted extraction repeats.
                string stamp = Assembly.GetExecutingAssembly().ManifestModule.ModuleVersionId.ToString();
                if (!File.Exists(Path.Combine(root, ".installed")) || File.ReadAllText(Path.Combine(root, ".installed")) != stamp)
                {
                    status("Распаковываю программу — это до минуты…");
                    Directory.CreateDirectory(root);
                    string fullRoot = Path.GetFullPath(root) + Path.DirectorySeparatorChar;
                    using (Stream input = Assembly.GetExecutingAssembly().GetManifestResourceStream("payload.zip"))
                    using (ZipArchive archive = new ZipArchive(input, ZipArchiveMode.Read))
                    {
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            string destination = Path.GetFullPath(Path.Combine(root, entry.FullName));
                            // Rejects any entry whose resolved path falls outside root, for
                            // example one containing ../ segments.
                            if (!destination.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase))
                                throw new Exception("Некорректный путь в комплекте.");
                            // An entry with an empty Name is a directory entry.
                            if (String.IsNullOrEmpty(entry.Name)) Directory.CreateDirectory(destination);
                            else
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                                using (Stream source = entry.Open()) using (FileStream target = File.Create(destination)) source.CopyTo(target);
                            }
                        }
                    }
                    File.WriteAllText(Path.Combine(root, ".installed"), stamp);
                }
            }
            finally { if (locked) mutex.ReleaseMutex(); }
        }
        if (command == "verify") return 0;
        status("Запускаю ORTHO / ROOM…");
        // The script path is quoted so spaces in root survive, and the command is passed as one
        // unquoted word.
        ProcessStartInfo app = new ProcessStartInfo(Path.Combine(root, "Runtime", "python.exe"), "\"" + Path.Combine(root, "launch.pyc") + "\" " + command)
        {
            WorkingDirectory = root,
            UseShellExecute = false,
            CreateNoWindow = true
        };
        // A failure to create the folder is ignored; the path is still handed to the app.
        try { Directory.CreateDirectory(dataRoot); } catch { }
        app.EnvironmentVariables["ORTHOROOM_DATA_ROOT"] = dataRoot;
        app.EnvironmentVariables["ORTHOROOM_LAUNCHER"] = Process.GetCurrentProcess().MainModule.FileName;
        app.EnvironmentVariables["ORTHOROOM_PROJECTS_ROOT"] = Path.Combine(localRoot, "Проекты");
        app.RedirectStandardOutput = true;
        app.RedirectStandardError = true;
        using (Process process = Process.Start(app))
        {
            // Both streams are read asynchronously before WaitForExit, so a full pipe buffer
            // cannot stall the child while the launcher waits.
            var output = process.StandardOutput.ReadToEndAsync();
            var errors = process.StandardError.ReadToEndAsync();
            process.WaitForExit();
            // A nonzero exit becomes an exception carrying both outputs; WithSplash shows it, and
            // Main's direct path logs it.
            if (process.ExitCode != 0) throw new Exception(output.Result + Environment.NewLine + errors.Result);
        }
        return 0;
    }
}
