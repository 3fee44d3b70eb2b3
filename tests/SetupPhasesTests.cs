// Runs each setup phase through SetupHost.exe in its own process, as the Windows Installer runs each phase,
// with a log config file in a temporary user profile, and checks the folders and the log.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace AddCustomizationCustomActions.Tests
{
    /// <summary>
    /// The constructor and Dispose both call Clear, so each test starts and ends with no TelroZo
    /// folders under the common application data, under the root or under the documents folder.
    /// </summary>
    public class SetupPhasesTests : IDisposable
    {
        const string SetupArchiveName = "warptuning_data_2024-05-01_10-30";
        const string OlderArchiveFileName = "warptuning_data_2023-01-01_10-00.7z";
        /// <summary>
        /// This rooted path lies under /TelroZo, which Clear deletes with the other folders.
        /// </summary>
        const string ShortcutSource = "/TelroZo/WarpTuning/Shortcuts/Demo Documents Folder Shortcut.lnk.temp";
        static readonly string AppFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/TelroZo/WarpTuning";
        static readonly string UserBrandFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/TelroZo";
        static readonly string Shortcut = UserBrandFolder + "/WarpTuning/Demo Documents Folder Shortcut.lnk";

        /// <summary>
        /// This random temp folder is passed to each phase as USERPROFILE, so every test instance
        /// has its own log config and log.
        /// </summary>
        readonly string userProfile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string logConfig;
        readonly string logFile;

        public SetupPhasesTests()
        {
            Clear();
            // The config's first line is a mode and its second is the log path; these tests expect
            // a log for mode 1 and none for mode 7.
            logConfig = Path.Combine(userProfile, "Documents", "WarpTuning_SetupCustomActions_Log.config");
            logFile = Path.Combine(userProfile, "setup.log");
            Directory.CreateDirectory(Path.GetDirectoryName(logConfig));
            // The config is written in UTF-16, the same encoding that Run uses to read the log.
            File.WriteAllText(logConfig, "1\r\n" + logFile, Encoding.Unicode);
        }

        public void Dispose()
        {
            Clear();
            // The brand folder is removed only when empty, because Clear deletes only its
            // WarpTuning subfolder.
            if (Directory.Exists(UserBrandFolder) && !Directory.EnumerateFileSystemEntries(UserBrandFolder).Any())
            {
                Directory.Delete(UserBrandFolder);
            }
            Directory.Delete(userProfile, true);
        }

        static void Clear()
        {
            // GetDirectoryName(AppFolder) is the TelroZo folder under the common application data,
            // so the whole brand folder goes.
            foreach (string folder in new[] { Path.GetDirectoryName(AppFolder), "/TelroZo", UserBrandFolder + "/WarpTuning" })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        // What the setup leaves before Commit: archives, the data in use of 'versionInUse', the shortcut source.
        static void MakeInstalledTree(string versionInUse)
        {
            Clear();
            Directory.CreateDirectory(AppFolder + "/Archives");
            Directory.CreateDirectory(AppFolder + "/Data");
            foreach (string fileName in new[] { SetupArchiveName + ".7z", OlderArchiveFileName, "notes.txt" })
            {
                File.WriteAllText(AppFolder + "/Archives/" + fileName, fileName);
            }
            File.WriteAllText(AppFolder + "/Data/data.xml", "<data/>");
            // The version in use follows 179 '#' characters and ends with CRLF; Commit keeps Data
            // and this file when that text equals the date-time part of SetupArchiveName and
            // deletes them otherwise.
            File.WriteAllText(AppFolder + "/InstalledDataInfo.dat", new string('#', 179) + versionInUse + "\r\n");
            Directory.CreateDirectory(Path.GetDirectoryName(ShortcutSource));
            File.WriteAllText(ShortcutSource, "link");
            // Only the shortcut's folder is created, not the shortcut, so Commit has somewhere to
            // copy it and the unchanged-tree check can expect it absent.
            Directory.CreateDirectory(Path.GetDirectoryName(Shortcut));
        }

        static void AssertInstalledTreeUnchanged()
        {
            // Three files: the two archives and notes.txt written by MakeInstalledTree.
            Assert.Equal(3, Directory.GetFiles(AppFolder + "/Archives").Length);
            Assert.Empty(Directory.GetDirectories(AppFolder, "Archives_*"));
            Assert.True(File.Exists(AppFolder + "/Data/data.xml"));
            Assert.True(File.Exists(AppFolder + "/InstalledDataInfo.dat"));
            Assert.False(File.Exists(Shortcut));
        }

        Process Start(params string[] arguments)
        {
            // Mono splits the arguments as a shell does: a backslash escapes the next character.
            var startInfo = new ProcessStartInfo("mono", "SetupHost.exe " + string.Join(" ", arguments.Select(argument => "\"" + argument.Replace("\\", "\\\\") + "\"")))
            {
                UseShellExecute = false,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            };
            // MONO_IOMAP=all has Mono map Windows-style paths, such as those with backslashes,
            // onto the file system.
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            // USERPROFILE points the phase at this test's log config.
            startInfo.EnvironmentVariables["USERPROFILE"] = userProfile;
            // The phase runs at 13:xx local time, where the 24-hour clock and the 12-hour one differ.
            startInfo.EnvironmentVariables["TZ"] = "Etc/GMT" + (DateTime.UtcNow.Hour - 13).ToString("+0;-0");
            return Process.Start(startInfo);
        }

        static void WaitForExit(Process process)
        {
            // A phase gets 60 seconds, and a non-zero exit code fails the test as well.
            Assert.True(process.WaitForExit(60000), "The phase did not end: a message box may be open.");
            Assert.Equal(0, process.ExitCode);
        }

        // Runs one phase and returns its log, or null when no log was written.
        string Run(params string[] arguments)
        {
            using (Process process = Start(arguments))
            {
                WaitForExit(process);
            }
            // Returns null when the phase wrote no log; otherwise the log is read as UTF-16.
            return File.Exists(logFile) ? File.ReadAllText(logFile, Encoding.Unicode) : null;
        }

        static void Xdotool(string arguments)
        {
            // timeout stops xdotool after 30 seconds, and WaitForExit then requires exit code 0,
            // so a window that never appears fails the test.
            using (Process process = Process.Start(new ProcessStartInfo("timeout", "30 xdotool " + arguments) { UseShellExecute = false }))
            {
                WaitForExit(process);
            }
        }

        [Fact]
        public void InstallTrimsTheFolderAndWarnsThatThePermissionsFailed()
        {
            // The folder lies under the temp path, where the setup fails to set folder
            // permissions, shows a window titled 'WarpTuning Setup' and waits.
            using (Process process = Start("Install", "/CommonAppDataFolder=" + userProfile + "\\\\"))
            {
                // xdotool waits for that window, focuses it and presses Return so that the Install
                // process can exit.
                Xdotool("search --sync --onlyvisible --name \"WarpTuning Setup\" windowfocus --sync key Return");
                WaitForExit(process);
            }
            string log = File.ReadAllText(logFile, Encoding.Unicode);
            Assert.Contains("Install (AddCustomizationCustomActions version", log);
            // The parameter is logged with one trailing backslash.
            Assert.Contains("Parameter: CommonAppDataFolder = \"" + userProfile + "\\\"", log);
            Assert.Contains("[x]\tSetBuiltinUsersFullControlPermissionToDirectory(...): Changing permissions of folder '" + userProfile + "\\' failed!", log);
        }

        [Fact]
        public void CommitMovesOlderArchivesCopiesTheShortcutAndDeletesOtherData()
        {
            // The version in use is older than the setup's archive, so Commit removes the data in
            // use.
            MakeInstalledTree("2023-01-01_10-00");
            Run("Commit", "/AppVersion=1.2.0", "/UDCDataArchiveName=" + SetupArchiveName);
            string backupFolder = Assert.Single(Directory.GetDirectories(AppFolder, "Archives_*"));
            // The backup name uses the 24-hour clock; the hour is 13, or 14 if the run crosses the
            // hour.
            Assert.Matches(@"^Archives_\d{4}-\d\d-\d\d_1[34]-\d\d-\d\d$", Path.GetFileName(backupFolder));
            // Only the older-dated archive moves; the setup's own archive and notes.txt stay.
            Assert.Equal(new[] { OlderArchiveFileName }, Directory.GetFiles(backupFolder).Select(Path.GetFileName));
            Assert.Equal(new[] { "notes.txt", SetupArchiveName + ".7z" }, Directory.GetFiles(AppFolder + "/Archives").Select(Path.GetFileName).OrderBy(name => name));
            // The shortcut source's content shows up at the shortcut path, so the file was copied
            // there.
            Assert.Equal("link", File.ReadAllText(Shortcut));
            Assert.False(Directory.Exists(AppFolder + "/Data"));
            Assert.False(File.Exists(AppFolder + "/InstalledDataInfo.dat"));

            // The data in use is the setup's own version: it stays.
            MakeInstalledTree("2024-05-01_10-30");
            // The same call now finds the version in use equal to the setup's archive date.
            Run("Commit", "/AppVersion=1.2.0", "/UDCDataArchiveName=" + SetupArchiveName);
            Assert.True(File.Exists(AppFolder + "/Data/data.xml"));
            Assert.True(File.Exists(AppFolder + "/InstalledDataInfo.dat"));
        }

        [Fact]
        public void CommitWithAnEmptyArchiveNameDoesNothing()
        {
            MakeInstalledTree("2023-01-01_10-00");
            // The empty value is still stored, because the '=' is not at index 0.
            string log = Run("Commit", "/AppVersion=1.2.0", "/UDCDataArchiveName=");
            Assert.Contains("The parameters above cannot be empty!", log);
            AssertInstalledTreeUnchanged();
        }

        [Fact]
        public void UninstallMovesOlderArchivesAndDeletesTheShortcutAndData()
        {
            MakeInstalledTree("2024-05-01_10-30");
            // The shortcut exists before Uninstall runs, so its absence afterward shows Uninstall
            // deleted it.
            File.WriteAllText(Shortcut, "link");
            Run("Uninstall", "/AppVersion=1.2.0", "/UDCDataArchiveName=" + SetupArchiveName);
            // Exactly one dated backup folder holds the older archive.
            Assert.Single(Directory.GetDirectories(AppFolder, "Archives_*"));
            Assert.False(File.Exists(Shortcut));
            Assert.False(Directory.Exists(AppFolder + "/Data"));
            Assert.False(File.Exists(AppFolder + "/InstalledDataInfo.dat"));
        }

        [Fact]
        public void RollbackOnlyWritesTheLogHeader()
        {
            MakeInstalledTree("2023-01-01_10-00");
            // Rollback gets no parameters and leaves the tree as MakeInstalledTree built it.
            string log = Run("Rollback");
            Assert.Contains("Rollback (AddCustomizationCustomActions version", log);
            AssertInstalledTreeUnchanged();
        }

        [Fact]
        public void NoLogWithoutTheConfigFileOrWithAnUnknownMode()
        {
            // With no config file, no log is written.
            File.Delete(logConfig);
            Assert.Null(Run("Rollback"));

            // The config exists, but mode 7 writes no log.
            File.WriteAllText(logConfig, "7\r\n" + logFile, Encoding.Unicode);
            Assert.Null(Run("Rollback"));
        }
    }
}
