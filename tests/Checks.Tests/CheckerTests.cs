/*
 * Drives the two checker programs end to end against a faked Windows endpoint. Each test builds a
 * fresh Machine whose defaults pass every check, then breaks or adds one thing. It runs the newer
 * checker, the older one or both with command-line options. It then asserts on the printed text,
 * on the summary file that Machine.Summary reads, and on the registry keys and files the checkers
 * leave behind. Tests share nothing but the versioned exes that Machine builds and caches in the
 * test output folder.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Checks.Tests
{
    // One class, so the runs never overlap: the cleanup ends every Citrix Receiver process on the machine.
    public class CheckerTests
    {
        /// <summary>
        /// Final line either checker prints when no check failed; tests look for it as a substring,
        /// not as exact output.
        /// </summary>
        const string Success = "STATUS: All the prerequisites are met.";

        /// <summary>
        /// A lone -Model with no value is too few arguments: both checkers print usage and stop
        /// before any check, so no user line appears and no summary file is written.
        /// </summary>
        [Theory]
        [InlineData(Machine.Newer)]
        [InlineData(Machine.Older)]
        public void OneArgumentPrintsUsageAndNoSummary(string exe)
        {
            using var machine = new Machine();
            string output = machine.Run(exe, "-Model");
            Assert.Contains("Usage: ICALogonSimulatorChecks -Model free -Verbose Yes/No", output);
            Assert.DoesNotContain("Login User", output);
            Assert.Null(machine.Summary);
        }

        /// <summary>
        /// Adding a Chrome policy key brings the policy warning, yet the summary stays Success in
        /// both cases, so that notice never fails the run.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NewerCheckerPassesEveryCheckAndNamesChromePolicies(bool chromePolicies)
        {
            using var machine = new Machine();
            if (chromePolicies)
                machine.Key(@"SOFTWARE\Policies\Google\Chrome", ("HomepageLocation", "string", "about:blank"));
            // Model other with proxy off leaves out the portal check, as the absent portal line
            // confirms.
            string output = machine.Run(Machine.Newer, "-Model", "other", "-Verbose", "Yes", "-ProxyEnabled", "No");
            Assert.Contains("Contoso Enterprise Logon Simulator for Citrix", output);
            Assert.Contains("Login User: " + System.Environment.UserName, output);
            Assert.Contains("Session ID: 0", output);
            Assert.Contains("Local Administrator Privileges for the Login User: Enabled", output);
            Assert.Contains("Registry Access Permission for the Current User: Allowed", output);
            Assert.Contains("Operating System Language: Supported", output);
            Assert.Contains(".NET Framework: Installed", output);
            Assert.Contains("Chrome Browser: Installed", output);
            Assert.Contains("Citrix Receiver/Workspace App: Installed", output);
            Assert.Contains("ICA Client Registry Settings: Enabled", output);
            Assert.DoesNotContain("SaaS Portal", output);
            Assert.Contains(Success, output);
            // Comparing the bool checks both ways: the warning is present with the key and absent
            // without it.
            Assert.Equal(chromePolicies, output.Contains("The GPO settings applied on Google Chrome browser may impact"));
            Assert.Equal("Success", machine.Summary);
        }

        [Fact]
        public void OlderCheckerPassesEveryCheckAndBlocksChromeUpdates()
        {
            // The default machine passes every check, and afterwards the older checker must have
            // renamed the Chrome updater and written update-blocking policy values.
            using var machine = new Machine();
            // Off Windows the backslashed path is one file name in the working directory.
            string update = Path.Combine(machine.Dir, @"C:\Program Files\Google\Update\GoogleUpdate.exe");
            File.WriteAllText(update, "");
            string output = machine.Run(Machine.Older, "-Model", "other", "-Verbose", "Yes", "-ProxyEnabled", "No");
            Assert.Contains("zenroTia Enterprise Logon Simulator for Citrix", output);
            Assert.Contains("Operating System Language: Supported", output);
            Assert.Contains(".NET Framework: Installed", output);
            Assert.Contains("Chrome Browser: Installed", output);
            Assert.Contains("Citrix Receiver: Installed", output);
            Assert.Contains("ICA Client Registry Settings: Enabled", output);
            Assert.Contains("Citrix Receiver Processes: Not Running", output);
            Assert.DoesNotContain("SaaS Portal", output);
            Assert.Contains(Success, output);
            Assert.Equal("Success", machine.Summary);
            Assert.True(File.Exists(update.Replace("GoogleUpdate.exe", "GoogleUpdate_Blocked.exe")));
            string policy = machine.Values(@"SOFTWARE\Policies\Google\Update")!;
            // The newline before type differs from the single-line form Machine.Key writes, and
            // this key was never seeded, so these values must come from the checker.
            Assert.Contains("<value name=\"AutoUpdateCheckPeriodMinutes\"\ntype=\"int\">0</value>", policy);
            Assert.Contains("<value name=\"DisableAutoUpdateChecksCheckboxValue\"\ntype=\"int\">1</value>", policy);
            Assert.Contains("<value name=\"UpdateDefault\"\ntype=\"int\">0</value>", policy);
        }

        [Theory]
        [InlineData(Machine.Newer, "Contoso Express")]
        [InlineData(Machine.Older, "zenroTia Enterprise")]
        public void OptionNamesIgnoreCaseFirstValueWinsAndVerboseNoHidesActions(string exe, string header)
        {
            using var machine = new Machine();
            machine.RemoveKey(@"SOFTWARE\Clients\StartMenuInternet\Google Chrome");
            // Option names and values match in any case, and -Verbose appears twice with the first
            // value, no, winning. So the failure from the removed Chrome key prints no Action line
            // while the summary still fails.
            string output = machine.Run(exe, "-model", "FREE", "-VERBOSE", "no", "-Verbose", "yes", "-proxyenabled", "no");
            Assert.Contains(header, output);
            // Model FREE in capitals still runs the portal check, so model values ignore case too.
            Assert.Contains("Logon Simulator Agent communication with", output);
            Assert.Contains("Chrome Browser: Not Installed", output);
            Assert.DoesNotContain("Action:", output);
            Assert.Equal("Failure", machine.Summary);

            // Without -Verbose, actions are printed, and ProxyEnabled True drops the portal line
            // entirely; the machine keeps its missing Chrome key from the first run.
            output = machine.Run(exe, "-Model", "free", "-ProxyEnabled", "True");
            Assert.DoesNotContain("SaaS Portal", output);
            Assert.Contains("Action: Please install the latest Chrome Browser.", output);
        }

        [Theory]
        [InlineData(Machine.Newer)]
        [InlineData(Machine.Older)]
        public void RegistryAccessDeniedStopsTheRunWithoutSummary(string exe)
        {
            using var machine = new Machine();
            // Deleting this key also deletes every key below it, including the chrome.exe App
            // Paths key, which does not matter since the run stops at the access check.
            machine.RemoveKey(@"SOFTWARE\Microsoft\Windows");
            // An earlier run's result must not outlive the denial.
            File.WriteAllText(Path.Combine(machine.Dir, "PreCheckSummary.txt"), "Success");
            string output = machine.Run(exe, "-Model", "other", "-Verbose", "Yes");
            Assert.Contains("Registry Access Permission for the Current User: Denied", output);
            Assert.Contains(@"Please check the registry key HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows in the registry.", output);
            Assert.DoesNotContain("Operating System Language", output);
            // Null shows the checker removed the stale summary rather than leaving it.
            Assert.Null(machine.Summary);
        }

        [Fact]
        public void DotNetBelowEachProgramsRuleFails()
        {
            using var machine = new Machine();
            // Version 4.0.30319 is below the 4.5 the newer checker asks for.
            machine.DotNet("v4\\Full", "4.0.30319");
            string output = machine.Run(Machine.Newer, "-Model", "free", "-Verbose", "Yes");
            Assert.Contains(".NET Framework: Not Installed\nAction: Please install .NET Framework 4.5 or above.", output);
            Assert.DoesNotContain("SaaS Portal", output);
            Assert.Equal("Failure", machine.Summary);

            // The machine carries over from the first run, so the older checker sees the old v4
            // entry and no v3.5 key, and its action names 3.5.
            machine.RemoveKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5");
            output = machine.Run(Machine.Older, "-Model", "other", "-Verbose", "Yes");
            Assert.Contains(".NET Framework: Not Installed\nAction: Please install .NET Framework 3.5.", output);
            Assert.Equal("Failure", machine.Summary);
        }

        [Theory]
        [InlineData(Machine.Newer, 100, "Action: Please upgrade the Chrome Browser to the latest version (v116 or above).")]
        [InlineData(Machine.Older, 70, "Action: Please upgrade the Chrome Browser to the latest version (v76 or above).")]
        public void ChromeBelowEachProgramsVersionFails(string exe, int major, string action)
        {
            using var machine = new Machine();
            // Chrome replaces the App Paths value with an exe of this major: 100 is below the
            // newer checker's v116 and 70 below the older's v76, and an old Chrome is reported as
            // Not Installed.
            machine.Chrome(major);
            string output = machine.Run(exe, "-Model", "other", "-Verbose", "Yes");
            Assert.Contains("Chrome Browser: Not Installed\n" + action, output);
            Assert.Equal("Failure", machine.Summary);
        }

        [Theory]
        [InlineData("Online Plugin", 19, "Installed - Citrix Online Plugin Found\nAction: Please uninstall this Citrix Receiver/Workspace App")]
        [InlineData("ICA Client", 11, "Not Installed\nAction: Please upgrade the Citrix Receiver/Workspace App to the latest version (v12.x or above).")]
        [InlineData(null, 0, "Not Installed\nAction: Please install the latest Citrix Receiver/Workspace App from Citrix.com website.")]
        public void ReceiverOldOrOnlinePluginOrMissingFails(string? folder, int major, string expected)
        {
            using var machine = new Machine();
            // The default ICA Client 19 is removed first so each case sees only its own folder:
            // Online Plugin 19 is flagged for uninstall, ICA Client 11 falls below v12, and null
            // leaves no Citrix folder at all.
            machine.RemoveReceiver();
            if (folder != null)
                machine.Receiver(folder, major);
            string output = machine.Run(Machine.Newer, "-Model", "other", "-Verbose", "Yes");
            Assert.Contains("Citrix Receiver/Workspace App: " + expected, output);
            Assert.Equal("Failure", machine.Summary);
        }

        [Theory]
        [InlineData(Machine.Newer)]
        [InlineData(Machine.Older)]
        public void NonEnglishLocaleFails(string exe)
        {
            // Lcid reaches the checker as SYSTEM_LCID; this value makes the language check fail in
            // both checkers.
            using var machine = new Machine { Lcid = "1031" };
            string output = machine.Run(exe, "-Model", "other", "-Verbose", "Yes");
            Assert.Contains("Operating System Language: Not Supported\nPlease provide English version of Windows operating system.", output);
            Assert.Equal("Failure", machine.Summary);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void MissingOrWrongCcmSettingsAreWritten(bool keyMissing)
        {
            using var machine = new Machine();
            // Both starting states end the same way: the key is created or AllowLiveMonitoring is
            // corrected from 0, and the newline form of the values shows the checker rewrote them.
            if (keyMissing)
                machine.RemoveKey(@"Software\Citrix\ICA Client\CCM");
            else
                machine.Key(@"Software\Citrix\ICA Client\CCM", ("AllowLiveMonitoring", "int", "0"), ("AllowSimulationAPI", "int", "1"));
            string output = machine.Run(Machine.Newer, "-Model", "other", "-Verbose", "Yes");
            Assert.Contains("ICA Client Registry Settings: Enabled", output);
            string values = machine.Values(@"Software\Citrix\ICA Client\CCM")!;
            Assert.Contains("<value name=\"AllowLiveMonitoring\"\ntype=\"int\">1</value>", values);
            Assert.Contains("<value name=\"AllowSimulationAPI\"\ntype=\"int\">1</value>", values);
        }

        [Fact]
        public void UnreachablePortalFailsWithoutResponseCode()
        {
            using var machine = new Machine();
            // With no proxy in the environment and proxy off, the portal request fails and the
            // line shows no response code, unlike the proxied case below.
            string output = machine.Run(Machine.Newer, "-Model", "free", "-Verbose", "Yes", "-ProxyEnabled", "No");
            Assert.Contains("Contoso Logon Simulator Agent communication with Contoso SaaS Portal: Failed\nAction: Please ensure that the Contoso SaaS Portal (https://logonsimulator.contoso.example) is reachable", output);
            Assert.Equal("Failure", machine.Summary);
        }

        [Theory]
        [InlineData("200 OK", "Successful", "Success")]
        [InlineData("202 Accepted", "Failed - Response Code: 202", "Failure")]
        public async Task OlderCheckerReachesPortalThroughHttpProxy(string response, string status, string summary)
        {
            using var machine = new Machine();
            // Port 0 lets the OS pick a free port; the listener acts as the HTTP proxy.
            var portal = new TcpListener(IPAddress.Loopback, 0);
            portal.Start();
            machine.HttpProxy = "http://127.0.0.1:" + ((IPEndPoint) portal.LocalEndpoint).Port;
            // Accepts one connection, keeps the request line, and replies with the case's status
            // and an empty body.
            Task<string> request = Task.Run(() =>
            {
                using TcpClient client = portal.AcceptTcpClient();
                var reader = new StreamReader(client.GetStream());
                string firstLine = reader.ReadLine()!;
                // Reads header lines up to the blank line, or the end of the stream, so the reply
                // is sent only after the whole request has arrived.
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 " + response + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                client.GetStream().Write(reply);
                return firstLine;
            });
            // -ProxyEnabled No still sends the request through http_proxy, as the captured request
            // line shows.
            string output = machine.Run(Machine.Older, "-Model", "free", "-Verbose", "Yes", "-ProxyEnabled", "No");
            // Stopping after the run makes a blocked AcceptTcpClient throw, so the await below
            // fails instead of hanging when no request came.
            portal.Stop();
            // A proxied request carries the absolute URL in its request line.
            Assert.Equal("GET http://simulator-portal.example/ HTTP/1.1", await request);
            // Only 200 counts as success; 202 is reported with its code and fails the summary.
            Assert.Contains("zenroTia Logon Simulator Agent communication with zenroTia SaaS Portal: " + status + "\n", output);
            Assert.Equal(summary, machine.Summary);
        }

        [Fact]
        public void OlderCheckerWarnsOfReceiverProcessesAndNewerCleanupEndsThemAndLiftsChromeBlock()
        {
            using var machine = new Machine();
            string update = Path.Combine(machine.Dir, @"C:\Program Files\Google\Update\GoogleUpdate.exe");
            File.WriteAllText(update, "");
            // A copy of /bin/sleep named wfica32 runs for 60 seconds as a Citrix Receiver process
            // under that name.
            string receiver = Path.Combine(machine.Dir, "wfica32");
            File.Copy("/bin/sleep", receiver);
            using var process = Process.Start(receiver, "60");
            try
            {
                string output = machine.Run(Machine.Older, "-Model", "other", "-Verbose", "Yes");
                // The older checker only warns: the process line says Running, yet the summary is
                // Success and the Chrome update block is written.
                Assert.Contains("Citrix Receiver Processes: Running\nAction: Citrix Receiver processes were detected. Please kill all these processes.", output);
                Assert.Equal("Success", machine.Summary);
                Assert.NotNull(machine.Values(@"SOFTWARE\Policies\Google\Update"));

                // The newer checker's cleanup ends the process, deletes the whole update policy
                // key and puts GoogleUpdate.exe back under its own name.
                Assert.Contains(Success, machine.Run(Machine.Newer, "-Model", "other", "-Verbose", "Yes"));
                Assert.True(process.WaitForExit(10000));
                Assert.False(Directory.Exists(machine.KeyDir(@"SOFTWARE\Policies\Google\Update")));
                Assert.True(File.Exists(update));
            }
            finally
            {
                // Ends the sleep if an assertion failed before the newer run could.
                if (!process.HasExited)
                    process.Kill();
            }
        }
    }
}
