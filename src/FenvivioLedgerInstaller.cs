/*
 * Installs an application for the current user by extracting a zip archive, embedded as a manifest
 * resource, into LocalAppData\Programs, then adding a desktop shortcut and starting the installed
 * executable. Main copies the resource to a uniquely named temporary file, removes any earlier app
 * folder and extracts the archive. The temporary file is deleted when its wrapper is disposed.
 * Success returns exit code 0. Any exception returns 1 and, unless a quiet switch was given, shows
 * an error box. Quiet mode also skips launching the app.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;

internal static class FenvivioLedgerInstaller
{
    private const string AppName = "Fenvivio Ledger";
    private const string PayloadResourceName = "payload.zip";

    [DllImport("user32.dll", EntryPoint = "MessageBox", CharSet = CharSet.Unicode)]
    private static extern int MessageBox(IntPtr hWnd, string text, string caption, uint type);

    private static int Main(string[] args)
    {
        // Each switch must match a whole argument, ignoring case, so "/Q" counts but "/quiet=1"
        // does not.
        var quiet = HasSwitch(args, "/quiet") || HasSwitch(args, "/q") || HasSwitch(args, "/silent") || HasSwitch(args, "/s");
        try
        {
            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var programsDir = Path.Combine(localAppData, "Programs");
            var installDir = Path.Combine(programsDir, AppName);
            var appDir = Path.Combine(installDir, "Fenvivio Ledger Windows");
            var exePath = Path.Combine(appDir, "Fenvivio Ledger.exe");

            Directory.CreateDirectory(installDir);

            using (var payload = OpenPayload())
            using (var tempZip = TempPayloadFile(payload))
            {
                // The old folder is removed only after the payload has been found and copied, so a
                // missing payload leaves the earlier install untouched. Removing it also clears
                // stale files and avoids ExtractToDirectory throwing on files that already exist.
                if (Directory.Exists(appDir))
                {
                    Directory.Delete(appDir, true);
                }
                // The archive must hold the "Fenvivio Ledger Windows" folder at its root, or
                // exePath is not found.
                ZipFile.ExtractToDirectory(tempZip.Path, installDir);
            }

            // This throws when the archive did not produce exePath, so a wrongly laid out payload
            // is reported as a failed install.
            CreateDesktopShortcut(exePath, appDir);

            if (!quiet && File.Exists(exePath))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = exePath,
                    WorkingDirectory = appDir,
                    UseShellExecute = true
                });
            }
            return 0;
        }
        catch (Exception ex)
        {
            if (!quiet)
            {
                ShowMessage("Fenvivio Ledger could not be installed.\n\n" + ex.Message, AppName);
            }
            return 1;
        }
    }

    private static bool HasSwitch(string[] args, string value)
    {
        foreach (var arg in args)
        {
            if (string.Equals(arg, value, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }
        return false;
    }

    private static Stream OpenPayload()
    {
        var assembly = Assembly.GetExecutingAssembly();
        // The name is matched by suffix so that it still matches with any prefix, such as a
        // namespace. The first match with a non-null stream wins.
        foreach (var name in assembly.GetManifestResourceNames())
        {
            if (name.EndsWith(PayloadResourceName, StringComparison.OrdinalIgnoreCase))
            {
                var stream = assembly.GetManifestResourceStream(name);
                if (stream != null)
                {
                    return stream;
                }
            }
        }
        throw new InvalidOperationException("Installer payload is missing.");
    }

    /// <summary>
    /// Owns a file path and deletes the file on Dispose, so a using block removes the temporary
    /// archive even when extraction throws.
    /// </summary>
    private sealed class TempFile : IDisposable
    {
        public TempFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public void Dispose()
        {
            // Delete errors are swallowed so that cleanup cannot replace the exception or the
            // result already reached.
            try { File.Delete(Path); } catch { }
        }
    }

    private static TempFile TempPayloadFile(Stream payload)
    {
        // The "N" format gives 32 hex digits without dashes, keeping concurrent runs from sharing
        // a file.
        var tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "fenvivio-ledger-payload-" + Guid.NewGuid().ToString("N") + ".zip");
        // The wrapper exists before the copy, so a copy that fails midway still deletes the file.
        var tempFile = new TempFile(tempPath);
        try
        {
            using (var destination = File.Create(tempPath))
            {
                payload.CopyTo(destination);
            }
        }
        catch
        {
            // The file is disposed here only on failure. On success the caller owns the wrapper
            // and disposes it.
            tempFile.Dispose();
            throw;
        }
        return tempFile;
    }

    private static void CreateDesktopShortcut(string exePath, string workingDirectory)
    {
        if (!File.Exists(exePath))
        {
            throw new FileNotFoundException("Installed application executable was not found.", exePath);
        }

        var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        var shortcutPath = System.IO.Path.Combine(desktop, "Fenvivio Ledger.lnk");
        // If the WScript.Shell class is not registered, the install still succeeds, just without a
        // shortcut.
        var shellType = Type.GetTypeFromProgID("WScript.Shell");
        if (shellType == null)
        {
            return;
        }

        dynamic shell = Activator.CreateInstance(shellType)!;
        dynamic shortcut = shell.CreateShortcut(shortcutPath);
        shortcut.TargetPath = exePath;
        shortcut.WorkingDirectory = workingDirectory;
        shortcut.IconLocation = exePath;
        shortcut.Save();
        // Releasing the COM objects here frees them now instead of at some later finalization.
        Marshal.FinalReleaseComObject(shortcut);
        Marshal.FinalReleaseComObject(shell);
    }

    private static void ShowMessage(string text, string caption)
    {
        // 0x10 selects the error icon with a single OK button.
        MessageBox(IntPtr.Zero, text, caption, 0x10);
    }
}
