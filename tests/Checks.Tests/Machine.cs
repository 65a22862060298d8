/*
 * Builds a throwaway Windows endpoint in a temp folder and runs the checkers against it. The
 * constructor copies both built checkers in and seeds registry keys, each a folder holding
 * values.xml under registry/LocalMachine. Tests then change keys through Key, RemoveKey and the
 * Chrome, DotNet and Receiver helpers, call Run, and read the results back with Values and
 * Summary. Dispose deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Checks.Tests
{
    /// <summary>
    /// A Windows endpoint laid out in a temp folder: a Mono registry store, the Citrix folder under
    /// the working directory, Chrome's exe, and copies of the two checkers (the summary file is
    /// written beside the exe). By default every check passes.
    /// </summary>
    public sealed class Machine : IDisposable
    {
        public const string Newer = "LogonSimulator.exe";
        public const string Older = "ICALogonSimulatorChecks.exe";

        static readonly string BinDir = AppContext.BaseDirectory;
        /// <summary>
        /// Five levels up from the test output folder, e.g. from tests/Checks.Tests/bin/Debug/X to
        /// the folder holding src and stubs.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(BinDir, "../../../../.."));
        /// <summary>
        /// Name of the folder above the output folder, e.g. Debug, so the checkers are taken from
        /// the same configuration's net48 build.
        /// </summary>
        static readonly string Configuration = new DirectoryInfo(BinDir).Parent!.Name;
        static readonly Dictionary<string, string> ExePaths = new()
        {
            [Newer] = Path.Combine(Root, "src/LogonSimulator/bin", Configuration, "net48", Newer),
            [Older] = Path.Combine(Root, "src/zenroTia/bin", Configuration, "net48", Older),
        };

        /// <summary>
        /// Each Machine gets its own fresh temp folder.
        /// </summary>
        public readonly string Dir = Directory.CreateTempSubdirectory("checks-").FullName;
        /// <summary>
        /// Passed to each run as SYSTEM_LCID.
        /// </summary>
        public string Lcid = "1033";
        /// <summary>
        /// When null, no proxy variable is set for the run.
        /// </summary>
        public string? HttpProxy;

        /// <summary>
        /// Defaults pass both checkers: .NET 4.8 and 3.5, Chrome 120, ICA Client 19 and both CCM
        /// values at 1.
        /// </summary>
        public Machine()
        {
            foreach (var exe in ExePaths)
                File.Copy(exe.Value, Path.Combine(Dir, exe.Key));
            Key(@"SOFTWARE\Microsoft\Windows");
            DotNet("v4\\Full", "4.8.04084");
            DotNet("v3.5", "3.5.30729.4926");
            Chrome(120);
            Receiver("ICA Client", 19);
            Key(@"Software\Citrix\ICA Client\CCM", ("AllowLiveMonitoring", "int", "1"), ("AllowSimulationAPI", "int", "1"));
        }

        /// <summary>
        /// Maps a key to its folder, lower-cased with slashes: SOFTWARE\Microsoft\Windows gives
        /// Dir/registry/LocalMachine/software/microsoft/windows, so paths differing only in case
        /// share one key.
        /// </summary>
        public string KeyDir(string path) =>
            Path.Combine(Dir, "registry", "LocalMachine", path.ToLowerInvariant().Replace('\\', '/'));

        /// <summary>Creates a key of HKEY_LOCAL_MACHINE holding just these values.</summary>
        public void Key(string path, params (string Name, string Type, string Value)[] values)
        {
            Directory.CreateDirectory(KeyDir(path));
            // Rewrites values.xml whole, so earlier values of the key are dropped; passing no
            // values gives an empty values element.
            File.WriteAllText(Path.Combine(KeyDir(path), "values.xml"), "<values>" + string.Concat(values.Select(v =>
                $"<value name=\"{v.Name}\" type=\"{v.Type}\">{v.Value}</value>")) + "</values>");
        }

        /// <summary>
        /// Deletes the key and all keys below it; the key must exist.
        /// </summary>
        public void RemoveKey(string path) => Directory.Delete(KeyDir(path), true);

        /// <summary>
        /// Null when the key or its values file is gone.
        /// </summary>
        public string? Values(string path) =>
            File.Exists(Path.Combine(KeyDir(path), "values.xml")) ? File.ReadAllText(Path.Combine(KeyDir(path), "values.xml")) : null;

        public void DotNet(string key, string version) =>
            Key(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\" + key, ("Version", "string", version));

        public void Chrome(int major)
        {
            Key(@"SOFTWARE\Clients\StartMenuInternet\Google Chrome");
            // The empty name is the key's default value, pointing at an exe whose file version
            // carries the major.
            Key(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe", ("", "string", VersionedExe(major)));
        }

        /// <summary>Places cdviewer.exe of this major version in C:/Program Files/Citrix/FOLDER.</summary>
        public void Receiver(string folder, int major)
        {
            // The forward-slashed path makes real nested folders under Dir, starting at one named
            // C:.
            string dir = Path.Combine(Dir, "C:/Program Files/Citrix", folder);
            Directory.CreateDirectory(dir);
            // Overwrites, so a second call replaces the version.
            File.Copy(VersionedExe(major), Path.Combine(dir, "cdviewer.exe"), true);
        }

        /// <summary>
        /// Removes every Receiver folder at once.
        /// </summary>
        public void RemoveReceiver() => Directory.Delete(Path.Combine(Dir, "C:"), true);

        public string? Summary =>
            File.Exists(Path.Combine(Dir, "PreCheckSummary.txt")) ? File.ReadAllText(Path.Combine(Dir, "PreCheckSummary.txt")) : null;

        /// <summary>Runs a checker as a user does, through stubs/windows/run, and gives what it printed.</summary>
        public string Run(string exe, params string[] args)
        {
            var start = new ProcessStartInfo(Path.Combine(Root, "stubs/windows/run")) { WorkingDirectory = Dir, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(Dir, exe));
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            // Inherited proxy variables are cleared so runs do not pick up the host's proxy; only
            // HttpProxy is set back.
            foreach (string name in new[] { "http_proxy", "https_proxy", "HTTP_PROXY", "HTTPS_PROXY", "no_proxy", "NO_PROXY" })
                start.Environment.Remove(name);
            if (HttpProxy != null)
                start.Environment["http_proxy"] = HttpProxy;
            start.Environment["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "registry");
            start.Environment["SYSTEM_LCID"] = Lcid;
            using var process = Process.Start(start)!;
            // Reading all output before waiting keeps a full pipe from blocking the checker.
            string output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000), "the checker did not end");
            return output;
        }

        /// <summary>An exe whose file version has this major part, built once per version (the tests run one at a time).</summary>
        static string VersionedExe(int major)
        {
            // Cached in the shared output folder, which Dispose leaves alone, so later machines
            // reuse it.
            string exe = Path.Combine(BinDir, $"version{major}.exe");
            if (!File.Exists(exe))
            {
                string source = exe + ".cs";
                File.WriteAllText(source, $"[assembly: System.Reflection.AssemblyFileVersion(\"{major}.0.0.0\")] class V {{ static void Main() {{}} }}");
                using var mcs = Process.Start("mcs", new[] { "-out:" + exe, source })!;
                mcs.WaitForExit();
            }
            return exe;
        }

        /// <summary>
        /// Removes the temp folder with its copied exes, registry and summary.
        /// </summary>
        public void Dispose() => Directory.Delete(Dir, true);
    }
}
