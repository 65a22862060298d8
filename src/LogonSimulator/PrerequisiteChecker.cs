/*
 * Runs a console check of an endpoint's prerequisites. After parsing options and printing user and
 * session details, it tests admin rights, registry access, locale, .NET version, browser and
 * receiver installs, receiver registry settings and, for the free model without a proxy, portal
 * reachability. Each result goes through WriteSuccess or WriteFailure, and WriteFailure sets the
 * shared hasFailure flag that picks the closing note and the word written to the summary file. The
 * static verbose and model fields are set from the options before any output, because the writers
 * and the header read them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using zenroTia.LogonSimulator.Checks;

namespace LogonSimulator
{
  internal class PrerequisiteChecker
  {
    private static bool verbose = false;
    private static string model = string.Empty;
    private static bool hasFailure = false;
    private static bool proxyEnabled = false;

    private static void Main(string[] args)
    {
      // An exception that no handler catches ends the process with exit code 0.
      AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
      try
      {
        ClearConsole();
        // Fewer than two arguments shows the usage text, so a single token is rejected. The
        // shortest accepted form is one name and value pair, such as -Model free.
        if (args != null && args.Length <= 1)
        {
          PrintUsage();
          return;
        }
        CommandLineOptions options = new CommandLineOptions(args);
        verbose = options.Verbose;
        // Lowercased here so that the later comparisons with free ignore case.
        model = options.Model.ToLower();
        proxyEnabled = options.ProxyEnabled;
        PrintHeader();
        Console.Write("\n");
        Console.WriteLine("Login User: " + ChecksHelper.GetUserWithDomain());
        Console.Write("\n");
        Console.WriteLine("Session ID: " + ChecksHelper.GetSessionId());
        Console.Write("\n");
        Console.Write("Local Administrator Privileges for the Login User: ");
        if (ChecksHelper.isUserAdmin())
          WriteSuccess("Enabled");
        else
          WriteFailure("Not Enabled", "Action: Please provide local administrator privileges to the login user.");
        Console.Write("Registry Access Permission for the Current User: ");
        string registryAccessStatus = ChecksHelper.CheckRegistryAccess();
        // CheckRegistryAccess returns an empty string on success. Otherwise it returns a string
        // starting with NoPermission, or one whose second tilde-separated field is the key to
        // report.
        if (registryAccessStatus.Equals(string.Empty))
        {
          WriteSuccess("Allowed");
        }
        else
        {
          if (registryAccessStatus.StartsWith("NoPermission"))
            WriteFailure("Denied", "Action: Please provide read and write permission to access the registry.");
          else
            WriteFailure("Denied", "Please check the registry key " + registryAccessStatus.Split('~')[1] + " in the registry.");
          // Stops the whole run here, so later checks that read the registry are skipped, and the
          // summary file of an earlier run is deleted so that no stale result is left.
          File.Delete(Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), "PreCheckSummary.txt"));
          return;
        }
        Console.Write("Operating System Language: ");
        if (ChecksHelper.GetSystemLocale().ToLower().StartsWith("en-"))
          WriteSuccess("Supported");
        else
          WriteFailure("Not Supported", "Please provide English version of Windows operating system.");
        Console.Write(".NET Framework: ");
        List<string> dotNetVersions = ChecksHelper.GetDotNetVersions();
        bool dotNet45Installed = false;
        foreach (string version in dotNetVersions)
        {
          if (!string.IsNullOrEmpty(version))
          {
            // A part that is not a number leaves its value at 0, and a version with no dot throws
            // on index 1, which also leaves minor at 0. For example, 4.8 gives major 4 and minor 8
            // and counts as installed, while 3.5 is skipped.
            int major = 0;
            try
            {
              major = Convert.ToInt32(version.Split('.')[0]);
            }
            catch
            {
            }
            int minor = 0;
            try
            {
              minor = Convert.ToInt32(version.Split('.')[1]);
            }
            catch
            {
            }
            // The first qualifying entry ends the loop, while 4.0 fails the minor test and the
            // loop moves on.
            if (version.StartsWith("4.") || major >= 4)
            {
              if (minor >= 5)
              {
                dotNet45Installed = true;
                break;
              }
            }
          }
        }
        // dotNet45Installed stays false for an empty version list.
        if (dotNet45Installed)
          WriteSuccess("Installed");
        else
          WriteFailure("Not Installed", "Action: Please install .NET Framework 4.5 or above.");
        Console.Write("Chrome Browser: ");
        if (ChecksHelper.isChromeBrowserInstalled())
        {
          if (ChecksHelper.GetChromeVersion() >= 116)
            WriteSuccess("Installed");
          else
            WriteFailure("Not Installed", "Action: Please upgrade the Chrome Browser to the latest version (v116 or above).");
        }
        else
          WriteFailure("Not Installed", "Action: Please install the latest Chrome Browser.");
        Console.Write("Citrix Receiver/Workspace App: ");
        // The receiver install is checked first and needs version 12 or later. The online plugin
        // is only looked for when no receiver is found, and finding it still counts as a failure.
        if (ChecksHelper.CheckCitrixReceiverInstalled()) {
          if (ChecksHelper.GetCitrixReceiverVersion() >= 12)
            WriteSuccess("Installed");
          else
            WriteFailure("Not Installed", "Action: Please upgrade the Citrix Receiver/Workspace App to the latest version (v12.x or above).");
        }
        else if (ChecksHelper.CheckOnlinePluginReceiverInstalled())
          WriteFailure("Installed - Citrix Online Plugin Found", "Action: Please uninstall this Citrix Receiver/Workspace App and install the latest Citrix Receiver/Workspace App from Citrix.com website. Don't install the Citrix Receiver/Workspace Application from Windows Store.");
        else
          WriteFailure("Not Installed", "Action: Please install the latest Citrix Receiver/Workspace App from Citrix.com website. Don't install the Citrix Receiver/Workspace Application from Windows Store.");

        Console.Write("ICA Client Registry Settings: ");
        // The three checks run in a chain and each returns an empty string on success, so only the
        // first failure is reported. A later result starting with Value Invalid means the entry
        // holds the wrong value, and any other result means it is missing; in both cases the
        // second tilde-separated field is the key path shown. A failed first check returns a path
        // containing CCM, and removing that text leaves the parent key to name.
        var result = ChecksHelper.CheckCCMRegistryStatus();

        if (string.IsNullOrEmpty(result))
        {
          result = ChecksHelper.CheckAllowLiveMonitoringRegStatus();
          if (string.IsNullOrEmpty(result))
          {

            result = ChecksHelper.CheckAllowSimulationAPIRegStatus();
            if (string.IsNullOrEmpty(result))

              WriteSuccess("Enabled");

            else if (result.StartsWith("Value Invalid"))
              WriteFailure("Not Enabled", "Action: Please change the value to 1 for the key AllowSimulationAPI at the registry key " + result.Split('~')[1]);

            else
              WriteFailure("Not Enabled", "Action: Please add the key AllowSimulationAPI with REG_DWORD (1) at the registry key " + result.Split('~')[1]);
          }
          else if (result.StartsWith("Value Invalid"))

            WriteFailure("Not Enabled", "Action: Please change the value to 1 for the key AllowLiveMonitoring at the registry key " + result.Split('~')[1]);
          else

            WriteFailure("Not Enabled", "Action: Please add the key AllowLiveMonitoring with REG_DWORD (1) at the registry key " + result.Split('~')[1]);
        }

        else
          WriteFailure("Not Enabled", "Action: Please add the subkey CCM at the registry key " + result.Replace("CCM", string.Empty));

        // Portal reachability is tested only for the free model with no proxy, and only when .NET
        // 4.5 or later was found. Otherwise this check is neither printed nor counted.
        if (model.Equals("free") && !proxyEnabled)

        {
          if (dotNet45Installed)
          {
            Console.Write("Contoso Logon Simulator Agent communication with Contoso SaaS Portal: ");
            string url = "https://logonsimulator.contoso.example";
            int statusCode = 0;

            // CheckURLStatus reports the response code through statusCode. A failure that leaves
            // statusCode at 0 is printed without a code.
            if (ChecksHelper.CheckURLStatus(url, out statusCode))
              WriteSuccess("Successful");

            else if (statusCode != 0)
              WriteFailure("Failed - Response Code: " + statusCode, "Action: Please ensure that the Contoso SaaS Portal (" + url + ") is reachable from the logon simulation endpoint. Make ensure there is no proxy configured between the simulation endpoint and SaaS portal.");

            else
              WriteFailure("Failed", "Action: Please ensure that the Contoso SaaS Portal (" + url + ") is reachable from the logon simulation endpoint. Make ensure there is no proxy configured between the simulation endpoint and SaaS portal.");
          }
        }
        // Cleanup runs before the summary on every run that gets past the registry access check.
        CleanupHelper.StopSimulationProcesses();
        CleanupHelper.CleanUp(true);
        CleanupHelper.IsCleanupComplete();
        // hasFailure is true if any WriteFailure call ran above.
        if (hasFailure)
        {
          WriteActionNote();
          WriteSummary("Failure");
        }
        else
        {
          WriteSuccessNote();
          WriteSummary("Success");
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine("Main Exception: " + ex);
      }
    }

    private static void PrintHeader()
    {
      string edition = "Enterprise";
      // Reads the static model field, so Main sets it before calling here.
      if (model.Equals("free"))
        edition = "Express";
      Console.Write("--------------------------------------------------------------------------\nContoso " + edition + " Logon Simulator for Citrix – Prerequisites Check for Chrome\n--------------------------------------------------------------------------\n");
    }

    private static void ClearConsole()
    {
      try
      {
        // Console.Clear throws when output is redirected or no console is attached. The error is
        // ignored so the checks still run.
        Console.Clear();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Details print only in verbose mode. With verbose off, only the coloured status line and a
    /// blank line appear.
    /// </summary>
    private static void WriteSuccess(string status, string details = null)
    {
      try
      {
        Console.ForegroundColor = ConsoleColor.Green;
        Console.WriteLine(status);
        Console.ResetColor();
        if (verbose)
        {
          if (!string.IsNullOrEmpty(details))
            Console.WriteLine(details);
        }
        Console.Write("\n");
      }
      catch
      {
      }
    }

    private static void WriteWarning(string status, string details = null)
    {
      try
      {
        Console.ForegroundColor = ConsoleColor.Yellow;
        Console.WriteLine(status);
        Console.ResetColor();
        if (verbose)
        {
          if (!string.IsNullOrEmpty(details))
            Console.WriteLine(details);
        }
        Console.Write("\n");
      }
      catch
      {
      }
    }

    private static void WriteFailure(string status, string details = null)
    {
      try
      {
        // Set first so the run is marked failed even if the console output below throws.
        hasFailure = true;
        Console.ForegroundColor = ConsoleColor.Red;
        Console.WriteLine(status);
        if (verbose)
        {
          if (!string.IsNullOrEmpty(details))
            Console.WriteLine(details);
        }
        // The colour is reset after the details, so in verbose mode the action text also prints in
        // red.
        Console.ResetColor();
        Console.Write("\n");
      }
      catch
      {
      }
    }

    private static void WriteSuccessNote()
    {
      try
      {
        Console.Write("STATUS: All the prerequisites are met.");
        Console.WriteLine("\n");
        Console.WriteLine("Note:");
        Console.WriteLine("-----");
        Console.WriteLine("* If the logon simulation endpoint is a VM, make sure that you run the RDPSessionInteractiveTask.exe on the system from which you launched the RDP session to the VM.");
        // Adds the policy warning only when browser group policies are found.
        if (ChecksHelper.HasChromeGroupPolicies())
          Console.WriteLine("* The GPO settings applied on Google Chrome browser may impact the Contoso Logon Simulation.");
      }
      catch
      {
      }
    }

    private static void WriteActionNote()
    {
      try
      {
        Console.Write("ACTION: Please ensure that all the prerequisites are met.");
        Console.Write("\n");
      }
      catch
      {
      }
    }

    private static void WriteSummary(string summary)
    {
      try
      {
        // The file sits in the directory of the running assembly, the same path Main deletes after
        // a registry access failure.
        string path = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), "PreCheckSummary.txt");
        try
        {
          // The old file is removed first. If that fails, WriteAllText still tries to overwrite
          // it, and any error there is ignored too.
          if (File.Exists(path))
            File.Delete(path);
        }
        catch
        {
        }
        File.WriteAllText(path, summary);
      }
      catch
      {
      }
    }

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

    private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      Environment.Exit(0);
    }
  }
}
