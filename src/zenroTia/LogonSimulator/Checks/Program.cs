/*
 * Runs a fixed sequence of prerequisite checks for a logon simulation endpoint, prints each result
 * in colour to the console, and then records an overall Success or Failure in a summary file next
 * to the executable. Main reads the arguments and calls the ChecksHelper and ChromeUpgradeHelper
 * routines in a fixed order, sending each outcome through showSuccessMsg, showWarningMsg or
 * showFailedMsg. showFailedMsg sets the shared isAnyCheckFailed flag, and Main reads that flag at
 * the end to choose the closing note and the status to write. The verbose field decides whether
 * the action text after each status is printed. A failed registry check ends the run early and
 * deletes the summary file instead of writing one.
 */
using zenroTia.Common.Utilities;
using System;
using System.Reflection;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace zenroTia.LogonSimulator.Checks
{
    class Program
    {
        /// <summary>
        /// Set from the arguments; when false, only the coloured status words are printed and the
        /// action hints are dropped.
        /// </summary>
        static bool verbose = false;
        /// <summary>
        /// Held in lower case, so the later comparison with "free" also matches "Free" or "FREE".
        /// </summary>
        static string model = string.Empty;
        /// <summary>
        /// Only showFailedMsg sets this; warnings leave it false. Main reads it once, after every
        /// check, to pick the Success or Failure outcome.
        /// </summary>
        static bool isAnyCheckFailed = false;
        /// <summary>
        /// When true, the portal reachability check is skipped even for the free model.
        /// </summary>
        static bool isProxyEnabled = false;
        static void Main(string[] args)
        {

            // Add handler for UnhandledException
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;

            // Any exception raised inside this block is printed as "Main Exception" and ends the
            // run, so the checks after it do not run and no summary file is written.
            try
            {
                clearCmd();
                
                // With zero or one argument, only the usage text is printed, so a lone "-Model"
                // never reaches the checks.
                if (args != null && args.Length <= 1)
                {
                    PrintUsage();
                    return;
                }

                startMsg();

                ArgumentsUtil argsUtil = new ArgumentsUtil(args);
                verbose = argsUtil.Verbose;
                model = argsUtil.Model.ToLower();
                isProxyEnabled = argsUtil.isProxyEnabled;
                Console.Write("\n");
                

                // Login User
                Console.WriteLine("Login User: " + ChecksHelper.GetUserWithDomain());
                Console.Write("\n");

                // Session ID
                Console.WriteLine("Session ID: " + ChecksHelper.GetSessionId());
                Console.Write("\n");
                // Admin
                Console.Write("Local Administrator Privileges for the Login User: ");
                
                // A failure here is recorded but does not stop the run. Every later check except
                // the registry one also reports and continues.
                if (ChecksHelper.isUserAdmin())
                {
                    
                    showSuccessMsg("Enabled");
                }
                else
                {
                    showFailedMsg("Not Enabled", "Action: Please provide local administrator privileges to the login user.");
                }

                // Registry Check
                Console.Write("Registry Access Permission for the Current User: ");
                
                // An empty string means access is fine. Otherwise the text either starts with
                // "NoPermission" or carries a key path after its first '~', which the branch below
                // extracts.
                string registryCheckMsg = ChecksHelper.CheckRegistryAccess();
                
                if (registryCheckMsg.Equals(string.Empty))
                {
                    showSuccessMsg("Allowed");
                }
                else
                {
                    if (registryCheckMsg.StartsWith("NoPermission"))
                    {
                        showFailedMsg("Denied", "Action: Please provide read and write permission to access the registry.");
                    }
                    else
                    {
                        // Split('~')[1] takes the second segment, so "Missing~KeyPath~More" would
                        // show "KeyPath"; any text after a second '~' is dropped.
                        showFailedMsg("Denied", "Please check the registry key " + registryCheckMsg.Split('~')[1] + " in the registry.");
                    }
                    // A failed registry check ends the run here, so no later check runs, and the
                    // summary file of an earlier run is deleted so that no stale result is left.
                    File.Delete(Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), "PreCheckSummary.txt"));
                    // Returning here skips every later check, the closing note and
                    // WriteFinalStatusInFile, so no Failure status file exists for this run.
                    return;
                }


                // System set to English
                Console.Write("Operating System Language: ");
                
                var locale = ChecksHelper.GetSystemLocale();
                // Lower-casing before the prefix test lets both "EN-US" and "en-GB" pass, while a
                // bare "en" without a hyphen fails.
                if (locale.ToLower().StartsWith("en-"))
                {
                    showSuccessMsg("Supported");
                }
                else
                {
                    showFailedMsg("Not Supported", "Please provide English version of Windows operating system.");
                }
                
                

                // Dotnet Version
                Console.Write(".NET Framework: ");
                
                // Each entry is a version string. Its leading number before the first dot is
                // parsed into verNo, which stays 0 when that part is not numeric because the catch
                // swallows the error.
                var dotNetVersions = ChecksHelper.GetDotNetVersions();
                bool is35Available = false;
                bool isDotnet4UpAvailable = false;
                foreach (var dotNet in dotNetVersions)
                {
                    if (!string.IsNullOrEmpty(dotNet))
                    {
                        int verNo = 0;
                        try
                        {
                            verNo = Convert.ToInt32(dotNet.Split('.')[0]);
                        }
                        catch { }
                        // For example "3.5.30729" sets the 3.5 flag. "3.0" sets neither flag,
                        // since its major number 3 is below 4.
                        if (dotNet.StartsWith("3.5"))
                        {
                            is35Available = true;
                        }

                        // "4.8" passes through the prefix test, and something like "10.1" passes
                        // through verNo being 10, so any major version of 4 or higher counts.
                        if (dotNet.StartsWith("4.") || verNo >= 4)
                        {
                            isDotnet4UpAvailable = true;
                        }
                    }

                }

                // Both runtimes are required. When both are missing, only the 3.5 message appears,
                // because the 3.5 branch is tested first.
                if(is35Available && isDotnet4UpAvailable)
                {
                    showSuccessMsg("Installed");
                }
                else if (!is35Available) {
                    showFailedMsg("Not Installed", "Action: Please install .NET Framework 3.5.");
                }
                else  if (!isDotnet4UpAvailable)
                {
                    showFailedMsg("Not Installed", "Action: Please install .NET Framework 4.0 or above.");
                }
    
               
                // Chrome check
                Console.Write("Chrome Browser: ");
                
                if (ChecksHelper.isChromeBrowserInstalled())
                {
                    // The major version is compared as a number, so for example 75 fails with the
                    // upgrade hint and 76 passes.
                    if(ChecksHelper.GetChromeVersion() >= 76)
                    {
                        showSuccessMsg("Installed");
                    }
                    else
                    {
                        showFailedMsg("Not Installed", "Action: Please upgrade the Chrome Browser to the latest version (v76 or above).");
                    }
                }
                else
                {
                    showFailedMsg("Not Installed", "Action: Please install the latest Chrome Browser.");
                }
      
                // Disable Chrome Auto Update Service
                ChromeUpgradeHelper.StopChromeUpdateService();

                // Disable Chrome Auto Update EXE
                ChromeUpgradeHelper.RenameUpdateExe(true);

                // Disable Chrome AutoUpdate Registry
                ChromeUpgradeHelper.DisablePolicyRegistry();

                // Citrix Receiver Plugin Installed
                Console.Write("Citrix Receiver: ");
                             
                if (ChecksHelper.CheckCitrixReceiverInstalled())
                {
                    // Versions 12 and higher pass; anything lower, including 0, reports a failure
                    // with the upgrade hint.
                    int ver = ChecksHelper.GetCitrixReceiverVersion();
                    if (ver >= 12)
                        showSuccessMsg("Installed");
                    else
                        showFailedMsg("Not Installed", "Action: Please upgrade the Citrix Receiver to the latest version (v12.x or above).");
                }
                else
                {
                    // When the main client is not found, this second probe only changes the
                    // wording of the message. Both branches count as a failure.
                    if (ChecksHelper.CheckOnlinePluginReceiverInstalled())
                    {                      
                        showFailedMsg("Installed - Citrix Online Plugin Found", "Action: Please uninstall this Citrix Receiver and install the latest Citrix Receiver from Citrix.com website. Don't install the Citrix Receiver Application from Windows Store.");
                    }
                    else
                    {
                        showFailedMsg("Not Installed", "Action: Please install the latest Citrix Receiver from Citrix.com website. Don't install the Citrix Receiver Application from Windows Store.");
                    }
                }

             
                // CCM check
                Console.Write("ICA Client Registry Settings: ");
                

                // The three registry probes are chained: each one runs only when the previous one
                // returned empty, so only the first problem found is reported. A result starting
                // with "Value Invalid" means the value is wrong; any other non-empty result means
                // the value is absent. In both cases the text after '~' is the key path.
                string ccmStatus = ChecksHelper.CheckCCMRegistryStatus();
                if (string.IsNullOrEmpty(ccmStatus))
                {
                    ccmStatus = ChecksHelper.CheckAllowLiveMonitoringRegStatus();
                    if (string.IsNullOrEmpty(ccmStatus))
                    {
                        ccmStatus = ChecksHelper.CheckAllowSimulationAPIRegStatus();
                        if (string.IsNullOrEmpty(ccmStatus))
                        {
                            showSuccessMsg("Enabled");
                        }
                        else if(ccmStatus.StartsWith("Value Invalid"))
                        {
                            showFailedMsg("Not Enabled","Action: Please change the value to 1 for the key AllowSimulationAPI at the registry key " + ccmStatus.Split('~')[1]);
                        }
                        else
                        {
                            showFailedMsg("Not Enabled", "Action: Please add the key AllowSimulationAPI with REG_DWORD (1) at the registry key " + ccmStatus.Split('~')[1]);
                        }
                    }
                    else if (ccmStatus.StartsWith("Value Invalid"))
                    {
                        showFailedMsg("Not Enabled", "Action: Please change the value to 1 for the key AllowLiveMonitoring at the registry key " + ccmStatus.Split('~')[1]);
                    }
                    else
                    {
                        showFailedMsg("Not Enabled", "Action: Please add the key AllowLiveMonitoring with REG_DWORD (1) at the registry key " + ccmStatus.Split('~')[1]);
                    }
                }
                else
                {
                    // Every occurrence of "CCM" is removed from the returned text to leave the
                    // parent key path shown to the user.
                    showFailedMsg("Not Enabled", "Action: Please add the subkey CCM at the registry key " + ccmStatus.Replace("CCM", string.Empty));
                }


                // Proxy Check
                if (model.Equals("free") && !isProxyEnabled)
                {
                    // This check runs only for the "free" model with the proxy option off; for
                    // other models nothing is printed and the check is skipped.
                    Console.Write("zenroTia Logon Simulator Agent communication with zenroTia SaaS Portal: ");
                   
                    string saasHost = "http://simulator-portal.example";
                    int status = 0;
                    // A non-zero status after a failed request is shown as a response code. Zero
                    // falls through to the generic failure text.
                    bool result = ChecksHelper.CheckURLStatus(saasHost, out status);
                    if (result)
                        showSuccessMsg("Successful");
                    else if (status != 0)
                        showFailedMsg("Failed - Response Code: " + status, "Action: Please ensure that the zenroTia SaaS Portal (" + saasHost + ") is reachable from the logon simulation endpoint. Make ensure there is no proxy configured between the simulation endpoint and SaaS portal.");
                    else
                        showFailedMsg("Failed", "Action: Please ensure that the zenroTia SaaS Portal (" + saasHost + ") is reachable from the logon simulation endpoint. Make ensure there is no proxy configured between the simulation endpoint and SaaS portal.");
                }

          

                // Citrix Receiver processes check
                Console.Write("Citrix Receiver Processes: ");
                // Running processes only produce a yellow warning, which does not set
                // isAnyCheckFailed, so on their own they still end in Success.
                if (ChecksHelper.isAnyCitrixReceiverProcessesRunning())
                {
                    
                    showWarningMsg("Running", "Action: Citrix Receiver processes were detected. Please kill all these processes.");
                }
				else
                {
                    showSuccessMsg("Not Running");
                }


                // At this point every check that ran has reported, so the flag reflects all of
                // them. It selects both the closing note and the word written to the summary file.
                if (isAnyCheckFailed)
                {
                    showFailedNote();
                    WriteFinalStatusInFile("Failure");
                }
                else
                {
                    showSuccessNote();
                    WriteFinalStatusInFile("Success");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Main Exception: " + e);
            }
           
        }

        private static void startMsg()
        {
            string m = "--------------------------------------------------------------------------\n" +
                        "zenroTia Enterprise Logon Simulator for Citrix – Prerequisites Check for Chrome\n" +
                         "--------------------------------------------------------------------------\n";

            Console.Write(m);

        }

        /// <summary>
        /// Console.Clear throws when output is redirected; the error is swallowed so the checks
        /// still run.
        /// </summary>
        private static void clearCmd()
        {
            try
            {
                Console.Clear();
            }
            catch { }
        }

        /// <summary>
        /// The optional message is printed only in verbose mode and only when it is non-empty,
        /// after the colour has been reset.
        /// </summary>
        private static void showSuccessMsg(string status, string msg = null)
        {
            try
            {
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine(status);
                Console.ResetColor();

                if (verbose && !string.IsNullOrEmpty(msg))
                {
                    Console.WriteLine(msg);
                }
                Console.Write("\n");
            }
            catch { }
        }

        /// <summary>
        /// Works like showSuccessMsg but in yellow, and it leaves isAnyCheckFailed untouched.
        /// </summary>
        private static void showWarningMsg(string status, string msg = null)
        {
            try
            {
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.WriteLine(status);
                Console.ResetColor();

                if (verbose && !string.IsNullOrEmpty(msg))
                {
                    Console.WriteLine(msg);
                }
                Console.Write("\n");
            }
            catch { }
        }

        /// <summary>
        /// The failure flag is set before any console call, so a failed write cannot hide the
        /// failure. Unlike the other two helpers, the action text is printed while the colour is
        /// still red.
        /// </summary>
        private static void showFailedMsg(string status, string msg = null)
        {
            try
            {
                isAnyCheckFailed = true;
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(status);
                if (verbose && !string.IsNullOrEmpty(msg))
                {
                    Console.WriteLine(msg);
                }
                Console.ResetColor();
                Console.Write("\n");
            }
            catch { }

        }

        /// <summary>
        /// Printed only when no failure was recorded. The extra note about the remote session task
        /// appears whatever the verbose setting is.
        /// </summary>
        private static void showSuccessNote()
        {
            try
            {
                string note = "STATUS: All the prerequisites are met.";
        
                Console.Write(note);
                Console.WriteLine("\n");
                Console.WriteLine("Note:");
                Console.WriteLine("-----");
                Console.WriteLine("* If the logon simulation endpoint is a VM, make sure that you run the RDPSessionInteractiveTask.exe on the system from which you launched the RDP session to the VM.");
            }
            catch { }
        }

        private static void showFailedNote()
        {
            try
            {
                string note = "ACTION: Please ensure that all the prerequisites are met.";
              
                Console.Write(note);
                Console.Write("\n");
            }
            catch { }
        }

        /// <summary>
        /// The path comes from the executing assembly's location, so the file lands beside the
        /// executable rather than in the working directory. Any error during the delete or the
        /// write is swallowed, which can leave no file or an older one in place.
        /// </summary>
        private static void WriteFinalStatusInFile(string statusMsg)
        {
            try
            {
                string summaryFilePath = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), "PreCheckSummary.txt");
                try
                {
                    if (File.Exists(summaryFilePath))
                    {
                        File.Delete(summaryFilePath);
                    }
                }
                catch { }
                File.WriteAllText(summaryFilePath, statusMsg);
            }
            catch { }
        }


        /// <summary>
        /// The usage text lists -Model, -Verbose and -ProxyEnabled.
        /// </summary>
        private static void PrintUsage()
        {

            Console.WriteLine("Usage: ICALogonSimulatorChecks -Model free -Verbose Yes/No");
            Console.WriteLine("");
            Console.WriteLine("Options:");
            Console.WriteLine("");
            Console.WriteLine(" -Model free            To check the pre-requisites of free or express logon simulator.");
            Console.WriteLine(" -Verbose Yes/No        To enable or disable the verbose information.");
            Console.WriteLine(" -ProxyEnabled Yes/No   Optional, To enable or disable the proxy settings.");
 
        }

        /// <summary>
        /// Any unhandled exception, including one thrown outside Main's try block, ends the process
        /// at once with exit code 0 and writes no summary file.
        /// </summary>
        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            Environment.Exit(0);
        }
    }
}
