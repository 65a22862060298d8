using zenroTia.LogonSimulator.Checks;

namespace LogonSimulator
{
  /// <summary>
  /// Runs after the checks: ends the Citrix Receiver processes that the older checker only warns
  /// of, and lifts the Chrome auto-update block that it leaves behind.
  /// </summary>
  internal class CleanupHelper
  {
    public static void StopSimulationProcesses()
    {
      foreach (string processName in ChecksHelper.CitrixReceiverProcesses)
        ChromeUpgradeHelper.KillProcess(processName);
    }

    public static void CleanUp(bool enableChromeUpdates)
    {
      if (!enableChromeUpdates)
        return;
      ChromeUpgradeHelper.RenameUpdateExe(false);
      ChromeUpgradeHelper.EnablePolicyRegistry();
    }

    public static bool IsCleanupComplete()
    {
      return !ChecksHelper.isAnyCitrixReceiverProcessesRunning();
    }
  }
}
